/*
 * Lets the user pick an account, a product, a strategy index and two position legs, then sends one
 * combination request for them. Loading fills the account list, and each selection cascades down:
 * the account rebuilds the products, a product selects its allowed strategies, a strategy rebuilds
 * the first leg, the first leg rebuilds the second, and each leg change recomputes the quantity
 * cap. CombPositionStrategySetting.ini, read from the application root or else the manager path,
 * decides which products and strategy indexes are offered. The list_product field, filled by the
 * product pass, is read by both leg filters. Confirming packs both legs and the quantity into a
 * query string for the trade API.
 */
using CommonControl;
using I4Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;

namespace Order
{
    /// <summary>
    /// Interaction logic for PositionAssembleSettingWindow.xaml
    /// </summary>
    public partial class PositionAssembleSettingWindow : Window
    {
        /// <summary>
        /// Account to preselect, in the same "BrokerID-Account" form that the load handler puts in
        /// each account item's Tag. When no item matches it, the first account in the sorted list
        /// is chosen instead.
        /// </summary>
        private string m_broker_acc = "";
        /// <summary>
        /// Holds four-part symbol prefixes such as "TC.F.HSI.201908" that FilterProduct found for
        /// the selected account. It is cleared and refilled on every product rebuild. Most
        /// leg-filter branches test the selected product, or each candidate's prefix, against it,
        /// so those branches list nothing until FilterProduct has run for the current account.
        /// </summary>
        private List<string> list_product = new List<string>();

        /// <summary>
        /// The argument is only stored here. The lists are filled later by the Loaded handler,
        /// which matches the stored account against the account item tags.
        /// </summary>
        public PositionAssembleSettingWindow(string broker_acc)
        {
            // InitializeComponent creates the XAML-named controls, so it has to run before the
            // lines below touch line and comboBox_strategy.
            this.InitializeComponent();

            // 20200313 Hardware acceleration -> Software only
            Common.SetRenderModeSoftwareOnly(this);

            // Read once, by the Loaded handler, to choose the initial account item. Later account
            // changes come only from the account box.
            m_broker_acc = broker_acc;

            // The dark theme swaps in the BlackWindow style and shows the separator named line.
            // Any other theme value keeps the XAML defaults.
            if (Common.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
                line.Visibility = System.Windows.Visibility.Visible;
            }
            // The account list is filled on Loaded rather than here. Selecting an account there
            // starts the whole chain of product, strategy and leg rebuilds.
            Loaded += PositionAssembleSettingWindow_Loaded;
            // Takes the main window's icon, so Application.Current.MainWindow must already exist
            // when this dialog is created.
            this.Icon = Application.Current.MainWindow.Icon;



            //--20201226-增加畫面上不顯示覆蓋策略----
            string EnableCoverage = Func.GetAppGlobalPermanentData("EnableCoverage", "1", false);
            // Indexes 7 and 8 are hidden by matching their display text against resources. An item
            // whose text equals one of those two resources is hidden no matter its position.
            if (EnableCoverage == "0")
            {
                // Every strategy item is checked, so each must be a ComboBoxItem whose Content is
                // not null. FilterStrategy repeats this hiding after it re-shows items from the
                // settings file.
                foreach (ComboBoxItem i in comboBox_strategy.Items)
                {
                    if (i.Content.ToString() == Func.GetResource("PositionAssembleSettingWindow.k01.7", "").ToString() ||
                        i.Content.ToString() == Func.GetResource("PositionAssembleSettingWindow.k01.8", "").ToString())
                    {
                        // Collapsing hides the item in the drop-down, and disabling it also keeps
                        // it from being chosen with the keyboard.
                        i.Visibility = Visibility.Collapsed;
                        i.IsEnabled = false;
                    }

                }
            }
        }

        /// <summary>
        /// Builds the account list from shown positions whose symbol fits a product structure in
        /// the settings file, then selects an account. Exceptions are logged and swallowed, so a
        /// failure part way through leaves the account list partly filled and possibly nothing
        /// selected.
        /// </summary>
        private void PositionAssembleSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Holds three-part prefixes read from the settings keys. It stays empty when the
                // file is missing or has no matching keys, and that empty state later lets every
                // shown position through.
                List<string> list_product_structure = new List<string>();

                // The settings file in the application root is tried first. The copy in the
                // manager path is used only when the root one does not exist.
                string file_path = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                // Root 沒有檔案, 抓 Manager
                if (!System.IO.File.Exists(file_path))
                {
                    // The manager copy is only a fallback path. If it is missing too, the
                    // existence check below skips the read and the structure list stays empty.
                    file_path = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                }

                if (System.IO.File.Exists(file_path))
                {
                    // Every key of every section is scanned here. Section names play no part in
                    // this pass, only the key names.
                    string[] section_ss = TCoreAPI.Util.ReadSections(file_path);
                    foreach (string section in section_ss)
                    {
                        string[] key_ss = TCoreAPI.Util.ReadKeys(section, file_path);
                        foreach (string key in key_ss)
                        {
                            // Only keys for the "TC.O" and "TC.F" prefixes are kept, cut down to
                            // their first three dot-separated parts. Keys with fewer than three
                            // parts would throw here, and the whole load would fall into the
                            // catch.
                            if (key.StartsWith("TC.O") || key.StartsWith("TC.F"))
                            {
                                // For example, the key "TC.O.TXO.201908H" becomes "TC.O.TXO". Two
                                // keys with the same first three parts add the same prefix twice,
                                // which does not change the outcome of the prefix test below.
                                string[] key_ss1 = key.Split('.');
                                list_product_structure.Add(key_ss1[0] + "." + key_ss1[1] + "." + key_ss1[2]);
                            }
                        }
                    }
                }

                //Dict1[][itemname, displayname]
                List<string> list_acc1 = new List<string>();
                // Maps each "BrokerID,Account" key to the ShowAccount text that the account box
                // displays.
                Dictionary<string, string> dict_acc1 = new Dictionary<string, string>();
                // Iterates a ToList copy of the shared position list, so the loop works over a
                // snapshot taken at this point.
                foreach (PositionData pd in Common.list_all_position.ToList())
                {
                    // 要是有「顯示」的部位才List
                    if (pd.IsShow)
                    {
                        // 找出這個部位的複合商品代碼，並且再List裡面,才可被加入下拉選單
                        bool productListed = false;

                        // When no product structures were read (missing file or no matching keys),
                        // every shown position is let through.
                        if (list_product_structure.Count == 0)
                        {
                            // The filter is off when no structure was read, so every shown
                            // position may contribute its account.
                            productListed = true;
                        }
                        else
                        {
                            foreach (string product_structure in list_product_structure)
                            {
                                // Plain prefix test on the symbol: "TC.O.TXO.201908H" passes for
                                // the structure "TC.O.TXO". The first match is enough, so the loop
                                // breaks there.
                                if (pd.Symbol.StartsWith(product_structure))
                                {
                                    productListed = true;
                                    break;
                                }
                            }
                        }

                        if (productListed == true)
                        {

                            // The account list is keyed by "BrokerID,Account" to keep it free of
                            // duplicates. The item tag uses "-" instead, and the other handlers
                            // compare against that tag form.
                            string broker_acc = pd.BrokerID + "," + pd.Account;
                            // Only the first position of each account records its ShowAccount.
                            // Later positions of the same account are not read for display text.
                            if (!list_acc1.Contains(broker_acc))
                            {
                                list_acc1.Add(broker_acc);
                                dict_acc1[broker_acc] = pd.ShowAccount;
                            }
                        }
                    }
                }

                // Sorted as "BrokerID,Account" text with the default string comparer, so the
                // accounts of one broker sit together and the order follows broker ID first.
                list_acc1.Sort();
                foreach (string broker_acc in list_acc1)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    // Splitting on the comma gives back the broker ID and the account. The tag is
                    // then rebuilt with a hyphen to match m_broker_acc and the "BrokerID-Account"
                    // comparisons in the other handlers.
                    string[] broker_acc_ss = broker_acc.Split(',');
                    string broker_id = broker_acc_ss[0];
                    string acc_code = broker_acc_ss[1];
                    cbi.Tag = broker_id + "-" + acc_code;
                    // The display text comes from the dictionary, while the tag carries the
                    // identifying key.
                    cbi.Content = dict_acc1[broker_acc];
                    comboBox_account.Items.Add(cbi);

                    // 預設顯示 按鈕BrokerID-Account
                    if (broker_id + "-" + acc_code == m_broker_acc)
                    {
                        // Assigning SelectedItem raises the account handler, which rebuilds the
                        // products and the first leg for this account.
                        comboBox_account.SelectedItem = cbi;
                    }
                }

                // If that account is not in the list, the first account is selected so the lower
                // lists still get filled.
                if (comboBox_account.SelectedIndex < 0 && comboBox_account.Items.Count > 0)
                {
                    // Setting the index raises the same account handler as a match above would.
                    this.comboBox_account.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // Logged with message and stack trace. The window stays open with whatever was
                // added before the failure.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 覆寫以取得Control Template中的物件
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Looks up the template parts PART_Close and PART_TITLEBAR. Each lookup is
            // null-checked, so a template without them leaves that feature unhooked and raises no
            // error.
            try
            {
                Button btn_Close = this.GetTemplateChild("PART_Close") as Button;
                if (btn_Close != null)
                {
                    // Clicking the template's close button closes the window without sending
                    // anything.
                    btn_Close.Click += btn_close_Click;
                }

                Border bdr_TitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr_TitleBar != null)
                {
                    // Pressing on the title bar starts a window drag.
                    bdr_TitleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be held down. This handler only runs on a
            // left-button press, so that condition holds.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closes without sending a request.
            this.Close();
        }

        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text, so any character that fails
            // IsTextAllowed_PosInt never reaches the quantity box.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// With the text filter above, this leaves typing as the only way to enter text, because
        /// pasted text does not go through the PreviewTextInput check.
        /// </summary>
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Disallow the user from copying, cutting, and pasting the text in the text box.
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void ComboBox_strategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 while nothing is selected. That case falls into the else
                // branch and restores both rows.
                int strategy = comboBox_strategy.SelectedIndex;
                // Indexes 6 and 7 are single-leg, so rows 5 and 6 (the gap and the second leg's
                // row) collapse to zero height. For any other index they are restored to 10 and
                // Auto.
                if (strategy == 6 || strategy == 7)
                {
                    // The row numbers refer to the grid layout in the XAML, so moving rows there
                    // means changing these indexes.
                    grid.RowDefinitions[5].Height = new GridLength(0);
                    grid.RowDefinitions[6].Height = new GridLength(0);
                }
                else
                {
                    grid.RowDefinitions[5].Height = new GridLength(10);
                    grid.RowDefinitions[6].Height = new GridLength(1, GridUnitType.Auto);
                }

                // The strategy decides which positions fit the first leg, so that list is rebuilt
                // every time the strategy changes.
                SelectSymbol1();
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a failure here leaves the row heights or the first leg
                // as they were.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }

        }

        private void ComboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cbi = comboBox_account.SelectedItem as ComboBoxItem;

                // The product list depends on the account, so it is rebuilt before the first-leg
                // list, which reads the selected product.
                FilterProduct();
                // Also rebuilds the first leg directly, with whatever strategy is selected once
                // the product cascade started by FilterProduct has finished.
                SelectSymbol1();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        /// <summary>
        /// Rebuilds the product list for the selected account from its positions whose code is a
        /// section of the settings file, fills list_product with the same prefixes, queues a
        /// background name lookup, and selects the first product.
        /// </summary>
        private void FilterProduct()
        {
            try
            {
                // The "no product" note stays visible unless at least one product item is added by
                // the end.
                comboBox_product.Items.Clear();
                text_no_product.Visibility = Visibility.Visible;

                // 20200618 自訂用symbol, 之後正確比較不重複顯示product
                this.list_product.Clear();

                // With no account selected, the tag stays "". That never equals a
                // "BrokerID-Account" string, so no product is added.
                string broker_acc = "";
                ComboBoxItem cbi1 = comboBox_account.SelectedItem as ComboBoxItem;
                if (cbi1 != null)
                {
                    broker_acc = cbi1.Tag.ToString();
                }



                // Uses the same root-then-manager lookup as the load handler. It runs on every
                // rebuild, so the file is read fresh each time.
                string file_path = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                // Root 沒有檔案, 抓 Manager
                if (!System.IO.File.Exists(file_path))
                {
                    file_path = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                }

                if (System.IO.File.Exists(file_path))
                {
                    // Section names are product codes, the third dot-separated part of a symbol,
                    // such as "TXO" in "TC.O.TXO.201908H".
                    string[] product_structure_ss = TCoreAPI.Util.ReadSections(file_path);

                    if (Common.list_all_position.Count == 0)
                    {
                        // Only a debug log is written here. The loop below then adds nothing, and
                        // the note stays visible.
                        TCoreAPI.Logger.Debug(this, "[FilterProduct] list_all_position.Count=0");
                    }

                    // Iterates a snapshot of all positions. Only those of the selected account,
                    // compared in "BrokerID-Account" form, go further.
                    foreach (PositionData pd in Common.list_all_position.ToList())
                    {
                        // 20200205 listall是顯示所有的部位, listtotal才不會顯示已關閉的部位
                        if (broker_acc == pd.BrokerID + "-" + pd.Account)
                        {
                            //TC.O.TXO.201908H   20190724__9300__現貨指數__選擇權__歐式__國際__F.TAIEX.Option__TXO__TW|201908H
                            string[] symbol_ss = pd.Symbol.Split('.');



                            // A position is listed only when its third symbol part is a section
                            // name in the settings file. The symbol must have at least four
                            // dot-separated parts, or the indexing below throws.
                            if (product_structure_ss.Contains(symbol_ss[2]))
                            {
                                //ex TC.F.HSI.201908 // TCF.HIH.201908
                                string product_type = symbol_ss[0] + "." + symbol_ss[1] + "." + symbol_ss[2];

                                //TCO.TXO.20190825.9300
                                string p_type = symbol_ss[0] + "." + symbol_ss[1] + "." + symbol_ss[2] + "." + symbol_ss[3];

                                //TCO.TXO2.20190825.9300
                                string p_type2 = symbol_ss[0] + "." + symbol_ss[1] + "2." + symbol_ss[2] + "." + symbol_ss[3];


                                // For a symbol starting "TC.O.TXO.201908H", product_type is
                                // "TC.O.TXO", p_type is "TC.O.TXO.201908H" and p_type2 is
                                // "TC.O2.TXO.201908H", with the "2" appended to the second part.
                                // The item text starts as the fourth part followed by
                                // product_type.
                                string product_title = product_type;
                                foreach (string product_structure in product_structure_ss)
                                {
                                    // Keys are read for every section on each matching position,
                                    // not only for the position's own section. A key placed under
                                    // another section can therefore still add the product.
                                    string[] strikeKey_ss1 = TCoreAPI.Util.ReadKeys(product_structure, file_path);
                                    foreach (string strikeKey in strikeKey_ss1)
                                    {
                                        // isAdd becomes true only the first time a four-part
                                        // prefix is seen, so each prefix yields one item however
                                        // many positions or keys match it.
                                        bool isAdd = false;
                                        // A product is added once per four-part prefix, whether it
                                        // matched through a "^" key or an exact three-part key.
                                        // list_product keeps the same products for later filtering
                                        // of the legs.
                                        if (strikeKey.StartsWith(p_type2 + "^")   // 20200225 新格式 TC.O.TE.CME201905^(lots1)
                                            )
                                        {
                                            if (!this.list_product.Contains(p_type))
                                            {
                                                this.list_product.Add(p_type);
                                                isAdd = true;
                                            }
                                        }
                                        else if (strikeKey == product_type
                                            )
                                        {
                                            if (!this.list_product.Contains(p_type))
                                            {
                                                this.list_product.Add(p_type);
                                                isAdd = true;
                                            }
                                        }

                                        // One item is created only when this key added a new
                                        // prefix. Repeat matches add nothing.
                                        if (isAdd == true)
                                        { //20200625 先顯示"成交檔號碼 商品代碼", 商品名稱查到後再更新
                                            // The Tag carries the four-part prefix that
                                            // ComboBox_product_SelectionChanged passes to
                                            // FilterStrategy and that GetProductName matches when
                                            // it updates the text. The name lookup is queued to
                                            // the thread pool after this loop, so items first
                                            // appear with raw codes.
                                            ComboBoxItem cbi = new ComboBoxItem();
                                            cbi.Tag = p_type;
                                            // The item first shows the raw code. GetProductName
                                            // replaces the text once a name is found.
                                            cbi.Content = symbol_ss[3] + " " + product_title; //商品代碼 商品名稱
                                            comboBox_product.Items.Add(cbi);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // 20200618 查商品中文名稱
                    ThreadPool.QueueUserWorkItem(GetProductName);
                }
                else
                {
                    // Only a debug log is written. With no file, no product is listed and the note
                    // stays visible.
                    TCoreAPI.Logger.Debug(this, "[FilterProduct] file not found " + file_path);
                }

                if (comboBox_product.Items.Count > 0)
                {
                    // Selecting the first product raises the product handler, which runs
                    // FilterStrategy and, through the strategy selection, the leg rebuilds.
                    this.comboBox_product.SelectedIndex = 0;

                    text_no_product.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // Logged. The lists keep whatever was added before the failure.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        /// <summary>20200618 向底層詢問商品名稱</summary>
        private void GetProductName(object state)
        {
            // Runs on a thread pool thread. For each distinct position, it looks up the symbol
            // through Quote.SymbolLookup and takes the third dot-separated part of the first
            // result as the name, so a result "TC.F.TWF.FITX" gives "TWF". An exception in the
            // loop is logged and ends the remaining lookups.
            try
            {
                //這些商品中文名稱查到後再更新為OK (否則要等到底層查到近月選擇權中文名稱可能要1分鐘左右才查到)
                var distinct_list = Common.list_all_position.Distinct(new MyComparer2());
                foreach (var v in distinct_list)
                {
                    string[] symbol_ss = v.Symbol.Split('.');
                    // Uses the same four-part form as the product item tags, so only items built
                    // from this prefix are updated.
                    string product_type = symbol_ss[0] + "." + symbol_ss[1] + "." + symbol_ss[2] + "." + symbol_ss[3];

                    // Each position is looked up one by one on this pool thread. A slow lookup
                    // delays only the names, not the window.
                    List<string> product_list = Quote.SymbolLookup(UserControl4.QuoteAPI, -2, v.Symbol);
                    if (product_list.Count > 0)
                    {
                        // ex TC.F.TWF.FITX
                        string[] product_ss = product_list[0].Split('.');
                        // Results with fewer than three parts give no name and leave the item text
                        // unchanged.
                        if (product_ss.Length > 2)
                        {
                            string product_name = product_ss[2];

                            // ComboBox items belong to the UI thread, so the change is posted
                            // through the shared sync context instead of being made from the pool
                            // thread.
                            ToggleButtons.self.sync.Post(o =>
                            {
                                try
                                {
                                    // Runs later on the UI thread, so by then the item list may
                                    // belong to another account. Items whose tag still matches are
                                    // updated, and the rest are untouched. symbol_ss and
                                    // product_type are declared inside the loop, so each posted
                                    // callback keeps its own values.
                                    foreach (var comboBoxItem in this.comboBox_product.Items)
                                    {
                                        ComboBoxItem cbi = comboBoxItem as ComboBoxItem;

                                        if (cbi != null && cbi.Tag.ToString() == product_type)
                                        {
                                            // The new text keeps the "<code> <name>" shape,
                                            // replacing only the part after the space.
                                            cbi.Content = symbol_ss[3] + " " + product_name;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure in one posted update is logged and does not stop
                                    // the other callbacks.
                                    Logger.Exception(this, ex);
                                }
                            }, null);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged. Items not yet updated keep their raw code text.
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Passes the selected product's four-part tag to FilterStrategy, or an empty string when
        /// no product is selected.
        /// </summary>
        private void ComboBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no product selected, the strategy selection is cleared and nothing else
                // changes.
                if (comboBox_product.SelectedItem == null)
                {
                    // An empty product only clears the strategy selection. The strategy handler
                    // then runs with index -1 and empties the first leg.
                    FilterStrategy("");
                    return;
                }

                ComboBoxItem cbi1 = comboBox_product.SelectedItem as ComboBoxItem;
                //ex TC.F.HSI.201908
                string product = cbi1.Tag.ToString();
                // The tag is the four-part prefix set by FilterProduct.
                FilterStrategy(product);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        /// <summary>
        /// Shows only the strategy items that the settings file lists for the product, relabels
        /// items 0 and 2 for it, and selects the first visible item. A missing file or no matching
        /// key leaves every item hidden and nothing selected, so the leg lists stay empty.
        /// </summary>
        private void FilterStrategy(string product)
        {
            try
            {
                // The selection is cleared first so that no earlier strategy stays selected after
                // the visible set changes.
                comboBox_strategy.SelectedIndex = -1;

                // An empty product returns right after the selection is cleared. The items keep
                // the visibility that the last call gave them.
                if (product == "")
                {
                    return;
                }


                // 先Disable全部
                for (int i = 0; i < comboBox_strategy.Items.Count; ++i)
                {
                    // Every item is hidden and disabled, so only those named in a settings value
                    // reappear. Each item must be a ComboBoxItem or the cast leaves null and
                    // throws.
                    ComboBoxItem cbi = comboBox_strategy.Items[i] as ComboBoxItem;
                    cbi.Visibility = Visibility.Collapsed;
                    cbi.IsEnabled = false;
                }

                // ex TC.F.HSI.201908
                string[] product_ss = product.Split('.');
                // For "TC.F.HSI.201908", p_type is "TC.F.HSI" and p_type2 is "TC.F2.HSI.201908".
                // The tag needs at least four dot-separated parts, or the indexing throws into the
                // catch.
                string p_type = product_ss[0] + "." + product_ss[1] + "." + product_ss[2];
                string p_type1 = product_ss[0] + "." + product_ss[1] + "." + product_ss[2] + "." + product_ss[3];
                string p_type2 = product_ss[0] + "." + product_ss[1] + "2." + product_ss[2] + "." + product_ss[3];
                // The product-specific key appends the code, as in
                // "PositionAssembleSettingWindow.k01.1.HSI". A missing resource gives "" through
                // the default and falls back to the generic resource below.
                string Option1ShortNote = Func.GetResource("PositionAssembleSettingWindow.k01.1." + product_ss[2], "").ToString();
                // 20200513 避免沒設定中文名稱, 直接寫死
                string Option1ShortNote1 = Func.GetResource("PositionAssembleSettingWindow.k01.3." + product_ss[2], "").ToString();
                // If there is no product-specific text for indexes 0 and 2, the generic resource
                // is used, with built-in text as the last fallback.
                if (string.IsNullOrEmpty(Option1ShortNote))
                {
                    Option1ShortNote = Func.GetResource("PositionAssembleSettingWindow.k01.1", "认购牛市价差").ToString();
                }
                if (string.IsNullOrEmpty(Option1ShortNote1))
                {
                    Option1ShortNote1 = Func.GetResource("PositionAssembleSettingWindow.k01.3", "认沽牛市价差").ToString();
                }


                // Items 0 and 2 get product-specific labels, so the XAML list must hold at least
                // three items.
                ComboBoxItem cbi1 = comboBox_strategy.Items[0] as ComboBoxItem;
                ComboBoxItem cbi2 = comboBox_strategy.Items[2] as ComboBoxItem;
                // Relabelling happens before the coverage check at the end, which compares item
                // text and so sees these new labels.
                cbi1.Content = Option1ShortNote;
                cbi2.Content = Option1ShortNote1;

                string file_path = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                // Root 沒有檔案, 抓 Manager
                if (!System.IO.File.Exists(file_path))
                {
                    file_path = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                }

                if (System.IO.File.Exists(file_path))
                {
                    // Only the section named by the product code is read here. FilterProduct, by
                    // contrast, scans all sections.
                    string section = product_ss[2];
                    string[] strikeKey_ss = TCoreAPI.Util.ReadKeys(section, file_path);
                    foreach (string strikeKey in strikeKey_ss)
                    {
                        // An exact three-part key applies to every month of the code. Its value is
                        // a comma list of item indexes, so "0,4,8" shows items 0, 4 and 8.
                        if (strikeKey == p_type)
                        {
                            string tmp2 = TCoreAPI.Util.ReadString(section, strikeKey, "", file_path);
                            string[] tmp_ss = tmp2.Split(',');
                            for (int i = 0; i < comboBox_strategy.Items.Count; ++i)
                            {
                                ComboBoxItem cbi = comboBox_strategy.Items[i] as ComboBoxItem;

                                // Matching is by whole comma-separated tokens, so "1" does not
                                // turn on index 10.
                                if (tmp_ss.Contains(i.ToString()))
                                {
                                    // Items are made both visible and enabled, undoing the blanket
                                    // hiding above for this index.
                                    cbi.Visibility = Visibility.Visible;
                                    cbi.IsEnabled = true;
                                }
                            }
                        }

                        // Both branches only switch items on. When several keys match, the visible
                        // set is the union of their lists.
                        if (strikeKey.StartsWith(p_type2 + "^"))   // 20200225 新格式 TC.O.TE.CME201905^1=2,4
                        {
                            string tmp2 = TCoreAPI.Util.ReadString(section, strikeKey, "", file_path);
                            string[] tmp_ss = tmp2.Split(',');
                            for (int i = 0; i < comboBox_strategy.Items.Count; ++i)
                            {
                                ComboBoxItem cbi = comboBox_strategy.Items[i] as ComboBoxItem;

                                if (tmp_ss.Contains(i.ToString()))
                                {
                                    cbi.Visibility = Visibility.Visible;
                                    cbi.IsEnabled = true;
                                }
                            }
                        }
                    }
                }

                // The first visible strategy is selected, which starts the strategy handler and
                // rebuilds the legs.
                foreach (ComboBoxItem cbi in comboBox_strategy.Items)
                {
                    // Setting IsSelected raises the strategy handler, which collapses or restores
                    // the second-leg rows and rebuilds the first leg.
                    if (cbi.Visibility == Visibility.Visible)
                    {
                        cbi.IsSelected = true;
                        break;
                    }
                }

                //--20201226-增加畫面上不顯示覆蓋策略----
                string EnableCoverage = Func.GetAppGlobalPermanentData("EnableCoverage", "1", false);
                // Re-applied after the settings pass above, because that pass can make the items
                // matched by these resources visible again.
                if (EnableCoverage == "0")
                {
                    foreach (ComboBoxItem i in comboBox_strategy.Items)
                    {
                        if (i.Content.ToString() == Func.GetResource("PositionAssembleSettingWindow.k01.7", "").ToString() ||
                            i.Content.ToString() == Func.GetResource("PositionAssembleSettingWindow.k01.8", "").ToString())
                        {
                            i.Visibility = Visibility.Collapsed;
                            i.IsEnabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged. The strategy list keeps whatever visibility it had reached when the
                // failure happened.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        //納入帳戶、複合商品代碼、策略的限制
        private void SelectSymbol1()
        {
            // Rebuilds the first-leg list from positions of the selected account that fit the
            // selected product and strategy. The strategy index sets a call/put filter and a side.
            // Option strategies also pass a per-position adjustment-tag check, and futures
            // strategies need an exact product match. Items carry the position in Tag and a
            // "<sign><qty> <product>" text that later handlers parse, and selecting the first item
            // hands over to the first-leg handler.
            try
            {
                string broker_acc = "";
                int strategy = -1;

                ComboBoxItem cbi1 = comboBox_account.SelectedItem as ComboBoxItem;
                if (cbi1 != null)
                {
                    broker_acc = cbi1.Tag.ToString();
                }

                // If the strategy box is null, the index stays -1 and the list is only cleared.
                if (comboBox_strategy != null)
                {
                    strategy = comboBox_strategy.SelectedIndex;
                }

                ComboBoxItem cbi2 = comboBox_product.SelectedItem as ComboBoxItem;
                string product = "";
                // With no product, the string stays "". No list_product entry or four-part prefix
                // equals "", so nothing is listed.
                if (cbi2 != null && cbi2.Tag != null)
                {
                    // ex TC.F.HSI.201908
                    product = cbi2.Tag.ToString();
                }

                // PRIADJ is compared per position, so only positions with the same adjustment tag
                // as the product, or positions where both are empty, go into the first-leg list.
                string PRIADJ = Util.GetInstrumentInfo(product).SetPRIADJ;
                // Cleared before the checks, so an earlier list never survives a change to the
                // account, product or strategy.
                if (comboBox_symbol1 != null)
                {
                    comboBox_symbol1.Items.Clear();
                }

                // Both an account and a strategy are needed. Otherwise the list stays empty and no
                // item is selected.
                if (broker_acc != "" && strategy >= 0)
                {
                    string option_cp = "";
                    string longShort = "";
                    // Each index sets the option type (C, P, CP for either, or "" for futures) and
                    // the side (L long, S short, C covered, LS both) that a first-leg position
                    // must have. DCE and GFEX products use different rules for indexes 0, 2 and 5.
                    switch (strategy)
                    {
                        // Index 0 lists long calls, or long calls and puts when the product tag
                        // contains ".DCE" or ".GFEX".
                        case 0:
                            if (product.Contains(".DCE") || product.Contains(".GFEX"))
                            {
                                option_cp = "CP";
                            }
                            else
                            {
                                option_cp = "C";
                            }

                            longShort = "L";
                            break;
                        case 1:
                            option_cp = "P";
                            longShort = "L";
                            break;
                        // Index 2 lists long puts on most products, but short calls and puts on
                        // DCE/GFEX products.
                        case 2:
                            if (product.Contains(".DCE") || product.Contains(".GFEX"))
                            {
                                option_cp = "CP";
                                longShort = "S";
                            }
                            else
                            {
                                option_cp = "P";
                                longShort = "L";
                            }
                            break;
                        case 3:
                            option_cp = "C";
                            longShort = "L";
                            break;
                        case 4:
                            option_cp = "C";
                            longShort = "S";
                            break;
                        // Index 5 lists short positions: puts on DCE/GFEX products and calls
                        // elsewhere.
                        case 5:
                            if (product.Contains(".DCE") || product.Contains(".GFEX"))
                            {
                                option_cp = "P";
                            }
                            else
                            {
                                option_cp = "C";
                            }
                            longShort = "S";
                            break;
                        case 6:
                            option_cp = "C";
                            longShort = "S";
                            break;
                        // Index 7 is the only one that lists by the covered quantity instead of
                        // the free long or short quantity.
                        case 7:
                            option_cp = "C";
                            longShort = "C";
                            break;
                        // Indexes 8 to 10 leave option_cp empty, which sends them to the futures
                        // branch below. Any index outside 0 to 14 leaves both strings empty and
                        // lists nothing.
                        case 8:
                            option_cp = "";
                            longShort = "L";
                            break;
                        case 9:
                            option_cp = "";
                            longShort = "LS";
                            break;
                        case 10:
                            option_cp = "";
                            longShort = "LS";
                            break;
                        // Indexes 11 to 14 accept either a call or a put on the first leg. The
                        // side differs: 11 and 14 short, 12 and 13 long.
                        case 11:
                            option_cp = "CP";
                            longShort = "S";
                            break;
                        case 12:
                            option_cp = "CP";
                            longShort = "L";
                            break;
                        case 13:
                            option_cp = "CP";
                            longShort = "L";
                            break;
                        case 14:
                            option_cp = "CP";
                            longShort = "S";
                            break;
                    }

                    // Both strings being set marks an option strategy. Only these positions go
                    // through the adjustment-tag comparison.
                    if (option_cp != "" && longShort != "")
                    {
                        foreach (PositionData pd in Common.list_all_position.ToList())
                        {
                            // 20200205 listall是顯示所有的部位, listtotal才不會顯示已關閉的部位
                            string PRIADJ1 = Util.GetInstrumentInfo(pd.Symbol).SetPRIADJ;
                            // Because && binds tighter than ||, this test reads as "both empty" or
                            // "equal". A null tag on one side and "" on the other therefore still
                            // pass, which == alone would reject.
                            if (string.IsNullOrEmpty(PRIADJ) && string.IsNullOrEmpty(PRIADJ1) || PRIADJ == PRIADJ1)
                            {
                                // Options are matched by prefix on the four-part product, so every
                                // strike and type under that prefix is a candidate.
                                if (broker_acc == pd.BrokerID + "-" + pd.Account && pd.Symbol.StartsWith(product))
                                {
                                    // qty stays 0 for any side other than L, S or C, and a zero
                                    // quantity is never listed.
                                    int qty = 0;
                                    if (longShort == "L")
                                    {
                                        qty = pd.LongAvailable;
                                    }
                                    else if (longShort == "S")
                                    {
                                        // The short quantity that can be used excludes the covered
                                        // part. For example, 10 short with 4 covered leaves 6.
                                        qty = pd.ShortAvailable - pd.Covered;
                                    }
                                    else if (longShort == "C")
                                    {
                                        // The covered side lists exactly the covered amount, for
                                        // example 4 covered gives an item "-4 <product>".
                                        qty = pd.Covered;
                                    }

                                    // Index 13 needs a position with both free long and free short
                                    // quantity, so positions without both are skipped.
                                    if (strategy == 13 && (pd.LongAvailable <= 0 || (pd.ShortAvailable - pd.Covered) <= 0))
                                    {
                                        continue;
                                    }

                                    //加入到symbol1 有Content會自動顯示在下拉清單
                                    string[] symbol_ss = pd.Symbol.Split('.');
                                    string p1 = symbol_ss[0] + "." + symbol_ss[1] + "." + symbol_ss[2];
                                    // "CP" accepts either a call or a put. Any other value must
                                    // match CallPut exactly, and only a positive quantity is
                                    // listed.
                                    if (list_product.Contains(product) && pd.IsShow == true &&
                                        qty > 0 && (
                                        option_cp == "CP" && (pd.CallPut == "C" || pd.CallPut == "P") || pd.CallPut == option_cp
                                        )
                                    )
                                    {
                                        // The Tag holds the position object. SetQtyMax,
                                        // Btn_ok_Click and SelectSymbol2 read back the leading
                                        // sign and number of the text, so changing its format
                                        // breaks them.
                                        ComboBoxItem cbi = new ComboBoxItem();
                                        cbi.Tag = pd;
                                        if (longShort == "L")
                                        {
                                            cbi.Content = "+" + qty + " " + pd.Product;
                                        }
                                        else if (longShort == "S" || longShort == "C")
                                        {
                                            cbi.Content = "-" + qty + " " + pd.Product;
                                        }

                                        // Adding an item does not select it. Selection happens
                                        // once, after the whole list is built.
                                        comboBox_symbol1.Items.Add(cbi);
                                    }
                                }
                            }
                        }
                    }
                    else if (longShort != "")
                    {
                        // Positions here are filtered by account and the exact four-part product.
                        // No adjustment-tag comparison is made in this branch.
                        foreach (PositionData pd in Common.list_all_position.ToList())
                        {
                            // 20200205 listall是顯示所有的部位, listtotal才不會顯示已關閉的部位
                            if (broker_acc == pd.BrokerID + "-" + pd.Account)
                            {
                                int qty = 0;

                                // 20200724 for select2 long and short
                                int qty_long = 0, qty_short = 0;

                                // For "LS", long and short are counted separately, so one position
                                // can show up as both a "+" item and a "-" item.
                                if (longShort == "LS")
                                {
                                    // A free quantity of zero or less counts as zero, so a
                                    // position with nothing free on either side is skipped by the
                                    // later checks.
                                    if (pd.LongAvailable > 0)
                                        qty_long = pd.LongAvailable;
                                    if ((pd.ShortAvailable - pd.Covered) > 0)
                                        qty_short = (pd.ShortAvailable - pd.Covered);
                                }
                                else if (longShort == "L")
                                {
                                    qty = pd.LongAvailable;
                                }
                                else if (longShort == "S")
                                {
                                    qty = pd.ShortAvailable - pd.Covered;
                                }
                                else if (longShort == "C")
                                {
                                    qty = pd.Covered;
                                }

                                //TC.F.TWF.01M1CWCN20
                                string[] symbol_ss = pd.Symbol.Split('.');
                                string p1 = symbol_ss[0] + "." + symbol_ss[1] + "." + symbol_ss[2] + "." + symbol_ss[3];
                                string p2 = symbol_ss[0] + "." + symbol_ss[1] + "." + symbol_ss[2];
                                string p4 = symbol_ss[0] + "." + symbol_ss[1] + "2." + symbol_ss[2] + "." + symbol_ss[3];

                                // Futures legs must match the selected four-part product exactly,
                                // not just start with it.
                                if (p1 == product)    // 20200125 只留下和所選商品相同的部位
                                {
                                    // Index 9 lists each shown futures position with free
                                    // quantity, once per side that has any.
                                    if (strategy == 9)
                                    {
                                        if (pd.IsShow == true && (qty_long > 0 || qty_short > 0) &&
                                            pd.CallPut == "" && longShort == "LS")
                                        {
                                            if (qty_long > 0)
                                            {
                                                ComboBoxItem cbi = new ComboBoxItem();
                                                cbi.Tag = pd;
                                                cbi.Content = "+" + qty_long + " " + pd.Product;
                                                comboBox_symbol1.Items.Add(cbi);
                                            }

                                            if (qty_short > 0)
                                            {
                                                ComboBoxItem cbi = new ComboBoxItem();
                                                cbi.Tag = pd;
                                                cbi.Content = "-" + qty_short + " " + pd.Product;
                                                comboBox_symbol1.Items.Add(cbi);
                                            }
                                        }
                                    }

                                    // 20200128增加跨2個期
                                    else if (strategy == 10)
                                    {
                                        if (pd.IsShow == true && (qty_long > 0 || qty_short > 0) &&
                                            pd.CallPut == "")
                                        {
                                            // The settings file is located and read again for
                                            // every matching position in this loop.
                                            string file_path = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                                            if (!System.IO.File.Exists(file_path))
                                            {
                                                file_path = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                                            }

                                            if (System.IO.File.Exists(file_path))
                                            {
                                                // Keys come from the section named by the position's
                                                // own code.
                                                string[] key = TCoreAPI.Util.ReadKeys(symbol_ss[2], file_path);

                                                // A null key list simply lists nothing for this
                                                // position.
                                                if (key != null)
                                                {
                                                    foreach (string strikeKey in key)
                                                    {
                                                        // For a symbol "TC.F.TWF.01M1...", p4 is
                                                        // "TC.F2.TWF.01M1". A key starting "TC.F2.TWF.01M1^"
                                                        // enables this position if its value mentions 10.
                                                        if (strikeKey.StartsWith(p4 + "^"))   // 20200225 新格式 TC.O.TE.CME201905^(xlots)
                                                        {
                                                            string tmp = TCoreAPI.Util.ReadString(symbol_ss[2], strikeKey, "", file_path);
                                                            // The value is checked by substring, so "10" is also
                                                            // found inside "110".
                                                            if (tmp.Contains(strategy.ToString()) && longShort == "LS")
                                                            {
                                                                bool isAdd = false;
                                                                if (qty_long > 0)
                                                                {
                                                                    ComboBoxItem cbi = new ComboBoxItem();
                                                                    cbi.Tag = pd;
                                                                    cbi.Content = "+" + qty_long + " " + pd.Product;
                                                                    comboBox_symbol1.Items.Add(cbi);
                                                                    isAdd = true;
                                                                }

                                                                if (qty_short > 0)
                                                                {
                                                                    ComboBoxItem cbi = new ComboBoxItem();
                                                                    cbi.Tag = pd;
                                                                    cbi.Content = "-" + qty_short + " " + pd.Product;
                                                                    comboBox_symbol1.Items.Add(cbi);
                                                                    isAdd = true;
                                                                }

                                                                if (isAdd)
                                                                {
                                                                    // Items are added once per position, even if several
                                                                    // "^" keys would match.
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Only index 8 reaches this branch, since indexes 9 and 10
                                        // take the branches above. It lists shown long futures
                                        // with a positive quantity whose product is in
                                        // list_product.
                                        if (list_product.Contains(product) && pd.IsShow == true && qty > 0 && pd.CallPut == "")
                                        {
                                            ComboBoxItem cbi = new ComboBoxItem();
                                            cbi.Tag = pd;
                                            if (longShort == "L")
                                            {
                                                cbi.Content = "+" + qty + " " + pd.Product;
                                            }
                                            else if (longShort == "S" || longShort == "C")
                                            {
                                                cbi.Content = "-" + qty + " " + pd.Product;
                                            }
                                            comboBox_symbol1.Items.Add(cbi);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // 20200328 初始化，只要有選商品，symbol1的部位下拉
                    if (comboBox_symbol1.Items.Count > 0)
                    {
                        // Selecting the first item raises the first-leg handler, which updates the
                        // info texts and the quantity cap and rebuilds the second-leg list.
                        comboBox_symbol1.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged. The first-leg list keeps whatever was added before the failure.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        //納入帳戶、複合商品代碼、策略的限制
        private void SelectSymbol2()
        {
            // Rebuilds the second-leg list from the selected first leg, account and strategy.
            // Option strategies pair legs by type, side, month, underlying, strike relation and
            // point value. Futures strategies pair by exchange, code, month or underlying, and for
            // indexes 9 and 10 the second leg takes the side opposite the first. Indexes 6 and 7
            // match no case, so their list stays empty, and selecting the first item hands over to
            // the second-leg handler.
            try
            {
                string broker_acc = "";
                int strategy = -1;
                PositionData spd = null;
                ComboBoxItem cbi1 = comboBox_account.SelectedItem as ComboBoxItem;
                if (cbi1 != null)
                {
                    broker_acc = cbi1.Tag.ToString();
                }

                if (comboBox_strategy != null)
                {
                    strategy = comboBox_strategy.SelectedIndex;
                }

                ComboBoxItem cbi2 = comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (cbi2 != null && cbi2.Tag != null)
                {
                    // The first leg's position is read back from the item Tag that SelectSymbol1
                    // set.
                    spd = cbi2.Tag as PositionData;
                }

                if (comboBox_symbol2 != null)
                {
                    // Cleared before anything else, so a failure or early return below leaves an
                    // empty second list.
                    comboBox_symbol2.Items.Clear();
                }


                // Without a first leg there is nothing to pair, so the second-leg list stays
                // empty.
                if (spd == null)
                {
                    return;
                }

                // Uses the first leg's adjustment tag. Candidates in the option branch must share
                // it under the same rule as in SelectSymbol1.
                string PRIADJ = Util.GetInstrumentInfo(spd.Symbol).SetPRIADJ;

                ComboBoxItem cbi3 = comboBox_product.SelectedItem as ComboBoxItem;
                // ex TC.F.HSI.201908
                string product = cbi3.Tag.ToString();

                if (broker_acc != "" && strategy >= 0 && spd != null)
                {
                    string option_cp = "";
                    string longShort = "";
                    // strikePrice stays "" for indexes 8 to 12, whose option_cp is also "", so
                    // they take the futures branch. Indexes 13 and 14 set "-" only so that the
                    // option branch runs.
                    string strikePrice = "";
                    // The second leg's option type, side and strike relation come from the
                    // strategy and the first leg. H means its strike must be higher than the first
                    // leg's, L lower, E equal, and "-" means the strike is handled by the
                    // strategy's own branch below.
                    switch (strategy)
                    {

                        // For index 0 on DCE/GFEX, the second leg keeps the first leg's type: a
                        // call pairs with a higher-strike short call, and a put with a
                        // lower-strike short put. Elsewhere the second leg is a short call with a
                        // higher strike.
                        case 0:
                            if (product.Contains(".DCE") || product.Contains(".GFEX"))
                            {
                                //看高看低要區分
                                if (spd.CallPut == "C")
                                {
                                    option_cp = "C";
                                    strikePrice = "H";
                                }
                                else if (spd.CallPut == "P")
                                {
                                    option_cp = "P";
                                    strikePrice = "L";
                                }
                                longShort = "S"; // 空
                            }
                            else
                            {
                                option_cp = "C";
                                longShort = "S";
                                strikePrice = "H";
                            }
                            break;
                        // Index 1 pairs the long put of the first leg with a short put at a lower
                        // strike.
                        case 1:
                            option_cp = "P";
                            longShort = "S";
                            strikePrice = "L"; ;
                            break;
                        case 2:
                            if (product.Contains(".DCE") || product.Contains(".GFEX"))
                            {
                                //看高看低要區分
                                if (spd.CallPut == "C")
                                {
                                    option_cp = "C";
                                    strikePrice = "H";
                                }
                                else if (spd.CallPut == "P")
                                {
                                    option_cp = "P";
                                    strikePrice = "L"; ;
                                }
                                longShort = "L"; // 多
                            }
                            else
                            {
                                option_cp = "P";
                                longShort = "S";
                                strikePrice = "H";
                            }
                            break;
                        case 3:
                            option_cp = "C";
                            longShort = "S";
                            strikePrice = "L";
                            break;
                        // Index 4 pairs the short call of the first leg with a short put at the
                        // same strike.
                        case 4:
                            option_cp = "P";
                            longShort = "S";
                            strikePrice = "E";
                            break;
                        case 5:
                            if (product.Contains(".DCE") || product.Contains(".GFEX"))
                            {
                                option_cp = "C";
                                longShort = "S";
                                strikePrice = "H";
                            }
                            else
                            {
                                option_cp = "P";
                                longShort = "S";
                                strikePrice = "L"; ;
                            }
                            break;
                        // Index 8 looks for a short futures leg. Its other conditions are in the
                        // futures branch below.
                        case 8:
                            option_cp = "";
                            longShort = "S";
                            break;
                        case 9:
                            option_cp = "";
                            longShort = "LS";
                            break;
                        case 10:
                            option_cp = "";
                            longShort = "LS";
                            break;
                        case 11:
                            // For index 11, the second leg's side follows the first leg's type:
                            // long for a call and short for a put. Any other type leaves the side
                            // empty and lists nothing.
                            option_cp = "";
                            if (spd.CallPut == "C")
                            {
                                longShort = "L";
                            }
                            else if (spd.CallPut == "P")
                            {
                                longShort = "S";
                            }
                            break;
                        case 12:
                            option_cp = "";
                            if (spd.CallPut == "C")
                            {
                                longShort = "S";
                            }
                            else if (spd.CallPut == "P")
                            {
                                longShort = "L";
                            }
                            break;
                        // The "-" only fills strikePrice so the option branch runs. Index 13 then
                        // compares symbols instead of strikes.
                        case 13:
                            option_cp = "CP";
                            longShort = "S";
                            strikePrice = "-";
                            break;
                        // Index 14 keeps the first leg's call or put type and looks for a long
                        // second leg.
                        case 14:
                            option_cp = "";
                            if (spd.CallPut == "C")
                            {
                                option_cp = "C";
                            }
                            else if (spd.CallPut == "P")
                            {
                                option_cp = "P";
                            }

                            longShort = "L";
                            strikePrice = "-";
                            break;
                    }

                    if (option_cp != "" && longShort != "" && strikePrice != "")
                    {
                        // Option candidates are scanned over a snapshot of all positions and
                        // filtered by adjustment tag and account first.
                        foreach (PositionData pd in Common.list_all_position.ToList())
                        {
                            // 20200205 listall是顯示所有的部位, listtotal才不會顯示已關閉的部位
                            string PRIADJ1 = Util.GetInstrumentInfo(pd.Symbol).SetPRIADJ;
                            if (string.IsNullOrEmpty(PRIADJ) && string.IsNullOrEmpty(PRIADJ1) || PRIADJ == PRIADJ1)
                            {
                                if (broker_acc == pd.BrokerID + "-" + pd.Account)
                                {
                                    // On the short side the covered part is subtracted, as for the
                                    // first leg. There is no covered side here.
                                    int qty = 0;

                                    if (longShort == "L")
                                    {
                                        qty = pd.LongAvailable;
                                    }
                                    else if (longShort == "S")
                                    {
                                        qty = pd.ShortAvailable - pd.Covered;
                                    }

                                    //TC.F.TWF.FITX.201908P
                                    string[] symbol_ss = pd.Symbol.Split('.');
                                    string p1 = symbol_ss[0] + "." + symbol_ss[1] + "." + symbol_ss[2] + "." + symbol_ss[3];
                                    string p2 = symbol_ss[0] + "." + symbol_ss[1] + "." + symbol_ss[2];

                                    if (strategy == 14)
                                    {
                                        //TC.H.CBD.SR.201912
                                        string[] symbol_ss_spd = spd.Symbol.Split('.');
                                        string p1_spd = symbol_ss_spd[0] + "." + symbol_ss_spd[1] + "." + symbol_ss_spd[2] + "." + symbol_ss_spd[3];

                                        //正常情況2個不能選用同一個商品
                                        if (pd.IsShow == true && qty > 0 && pd.CallPut == option_cp && pd != spd &&
                                            p1 == p1_spd &&  // 20200204 成交號碼相同
                                            pd.Month != spd.Month && pd.StrikePrice == spd.StrikePrice)
                                        {
                                            // Example: a first leg month of "201912" and a
                                            // candidate month of "202003", with the same four-part
                                            // prefix and strike, parse to 201912 and 202003, so
                                            // the candidate is listed. A month that fails to parse
                                            // counts as 0.
                                            int monthNumberNewType = 0;
                                            int.TryParse(spd.Month, out monthNumberNewType);
                                            int monthNumberNewType1 = 0;
                                            int.TryParse(pd.Month, out monthNumberNewType1);
                                            if (monthNumberNewType1 > monthNumberNewType)
                                            {
                                                ComboBoxItem cbi = new ComboBoxItem();
                                                cbi.Tag = pd;

                                                if (longShort == "L")
                                                {
                                                    cbi.Content = "+" + qty + " " + pd.Product;
                                                }
                                                else if (longShort == "S")
                                                {
                                                    cbi.Content = "-" + qty + " " + pd.Product;
                                                }
                                                comboBox_symbol2.Items.Add(cbi);
                                            }
                                        }
                                    }
                                    else if (strategy == 13)
                                    {
                                        // For index 13, the second leg is the same symbol as the
                                        // first, taken on the short side.
                                        if (pd.Symbol == spd.Symbol)
                                        {
                                            // The same symbol under the selected account is listed
                                            // with its free short quantity.
                                            ComboBoxItem cbi = new ComboBoxItem();
                                            cbi.Tag = pd;

                                            if (longShort == "L")
                                            {
                                                cbi.Content = "+" + qty + " " + pd.Product;
                                            }
                                            else if (longShort == "S")
                                            {
                                                cbi.Content = "-" + qty + " " + pd.Product;
                                            }
                                            comboBox_symbol2.Items.Add(cbi);
                                        }
                                    }
                                    else if (list_product.Contains(p1) && pd.IsShow == true && qty > 0 && pd.CallPut == option_cp
                                        && pd != spd //正常情況2個不能選用同一個商品
                                        && pd.Underlying == spd.Underlying && pd.Month == spd.Month)
                                    {
                                        // Strikes that do not parse count as 0.
                                        decimal tmp1 = 0;
                                        decimal tmp2 = 0;
                                        decimal.TryParse(spd.StrikePrice, out tmp1);
                                        decimal.TryParse(pd.StrikePrice, out tmp2);
                                        // tmp1 is the first leg's strike and tmp2 the candidate's.
                                        // For "H", first 100 with candidate 100 or lower is
                                        // skipped, so only strictly higher strikes remain.
                                        if (strikePrice == "H" && tmp1 >= tmp2)
                                        {
                                            continue;
                                        }

                                        // For "L", a first strike of 100 with a candidate of 95 is
                                        // kept, and 100 or above is skipped. "E" keeps only equal
                                        // strikes.
                                        if (strikePrice == "L" && tmp1 <= tmp2)
                                        {
                                            continue;
                                        }
                                        if (strikePrice == "E" && tmp1 != tmp2)
                                        {
                                            continue;
                                        }

                                        // 20190826增加過濾point value的條件
                                        decimal tmp3 = 0;
                                        decimal tmp4 = 0;

                                        // Point values come from GetInstrumentInfo. Two values
                                        // that both fail to parse count as 0, so they match.
                                        string ponitvalue1 = Util.GetInstrumentInfo(spd.Symbol).PointValue;  //從proto.db取得商品的 PointValue
                                        string ponitvalue2 = Util.GetInstrumentInfo(pd.Symbol).PointValue;   //從proto.db取得商品的 PointValue
                                        decimal.TryParse(ponitvalue1, out tmp3);
                                        decimal.TryParse(ponitvalue2, out tmp4);

                                        // Both legs must have the same point value, so legs of
                                        // different contract size are never paired.
                                        if (tmp3 != tmp4)
                                        {
                                            continue;
                                        }
                                        ComboBoxItem cbi = new ComboBoxItem();
                                        cbi.Tag = pd;

                                        if (longShort == "L")
                                        {
                                            cbi.Content = "+" + qty + " " + pd.Product;
                                        }
                                        else if (longShort == "S")
                                        {
                                            cbi.Content = "-" + qty + " " + pd.Product;
                                        }
                                        // The item keeps the "<sign><qty> <product>" text that
                                        // SetQtyMax and Btn_ok_Click parse.
                                        comboBox_symbol2.Items.Add(cbi);
                                    }
                                }
                            }
                        }
                    }
                    else if (longShort != "")
                    {
                        // The futures branch handles indexes 8 to 12. Candidates are filtered by
                        // account only before the per-strategy tests.
                        foreach (PositionData pd in Common.list_all_position.ToList())
                        {
                            // 20200205 listall是顯示所有的部位, listtotal才不會顯示已關閉的部位
                            if (broker_acc == pd.BrokerID + "-" + pd.Account)
                            {
                                int qty = 0;

                                // 20200724 for select2 long and short
                                int qty_long = 0, qty_short = 0;

                                // Uses the same per-side counting as SelectSymbol1, so one
                                // candidate can yield both a "+" and a "-" item.
                                if (longShort == "LS")
                                {
                                    if (pd.LongAvailable > 0)
                                        qty_long = pd.LongAvailable;
                                    if ((pd.ShortAvailable - pd.Covered) > 0)
                                        qty_short = (pd.ShortAvailable - pd.Covered);
                                }
                                else if (longShort == "L")
                                {
                                    qty = pd.LongAvailable;
                                }
                                else if (longShort == "S")
                                {
                                    qty = pd.ShortAvailable - pd.Covered;
                                }

                                //TC.F.TWS.2330.201912
                                string[] symbol_ss = pd.Symbol.Split('.');
                                string p1 = symbol_ss[0] + "." + symbol_ss[1] + "." + symbol_ss[2] + "." + symbol_ss[3];
                                string p2 = symbol_ss[0] + "." + symbol_ss[1] + "." + symbol_ss[2];

                                // 20190807 增加過濾同最小成交檔號碼
                                string[] symbol_ss_spd = spd.Symbol.Split('.');
                                // For a first leg "TC.F.TWF.FITX...", p4 is "TC.F2.TWF.FITX", the
                                // prefix of the "^" keys checked for index 10.
                                string p3 = symbol_ss_spd[0] + "." + symbol_ss_spd[1] + "." + symbol_ss_spd[2] + "." + symbol_ss_spd[3];
                                string p4 = symbol_ss_spd[0] + "." + symbol_ss_spd[1] + "2." + symbol_ss_spd[2] + "." + symbol_ss_spd[3];


                                //挑出第二項可以選的物件
                                if (strategy == 9)
                                {
                                    // For index 9, both legs must be on the same exchange and code
                                    // with different months, and the second leg must be the later
                                    // month.
                                    if (pd.IsShow == true &&
                                        pd.CallPut == "" && pd.Exchange == spd.Exchange && symbol_ss[3] == symbol_ss_spd[3] && pd.Month != spd.Month) // 20200226 期權交易所不同時不顯示
                                    {
                                        // Both months must parse and the candidate must be later:
                                        // a first month of "202001" with a candidate of "202003"
                                        // passes. A month that fails to parse is skipped.
                                        int monthNumberNewType, monthNumberNewType1;
                                        if (int.TryParse(spd.Month, out monthNumberNewType) &&
                                            int.TryParse(pd.Month, out monthNumberNewType1) && monthNumberNewType < monthNumberNewType1)
                                        {
                                            // The second leg takes the opposite side of the first:
                                            // a long first leg lists the candidate's free short
                                            // quantity, and a short first leg lists its free long
                                            // quantity.
                                            if (cbi2.Content.ToString().StartsWith("+"))
                                            {
                                                // The first leg's item text decides the side, so a
                                                // "+" first leg lists only candidates with free
                                                // short quantity.
                                                if (qty_short > 0)
                                                {
                                                    // 期貨反選跨期正套利長期部位
                                                    // ex symbol1選期指數近月多單部位, symbol2就選期指數遠月空單部位
                                                    ComboBoxItem cbi = new ComboBoxItem();
                                                    cbi.Tag = pd;
                                                    cbi.Content = "-" + qty_short + " " + pd.Product;
                                                    comboBox_symbol2.Items.Add(cbi);
                                                }
                                            }
                                            else if (cbi2.Content.ToString().StartsWith("-"))
                                            {
                                                if (qty_long > 0)
                                                {
                                                    // 期貨正選跨期正套利短期部位
                                                    // ex symbol1選期指數近月空單部位, symbol2就選期指數遠月多單部位
                                                    ComboBoxItem cbi = new ComboBoxItem();
                                                    cbi.Tag = pd;
                                                    cbi.Content = "+" + qty_long + " " + pd.Product;
                                                    comboBox_symbol2.Items.Add(cbi);
                                                }
                                            }
                                        }
                                    }
                                }

                                // 20200128增加跨2個期
                                else if (strategy == 10)
                                {
                                    if (pd.IsShow == true &&
                                        pd.CallPut == "")
                                    {
                                        // The file is looked up again for each candidate position.
                                        string file_path = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                                        if (!System.IO.File.Exists(file_path))
                                        {
                                            file_path = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                                        }

                                        if (System.IO.File.Exists(file_path))
                                        {
                                            // Keys come from the section named by the first leg's
                                            // code. Every key's value is read before the key name
                                            // is tested.
                                            string[] key = TCoreAPI.Util.ReadKeys(symbol_ss_spd[2], file_path);

                                            foreach (string strikeKey in key)
                                            {
                                                string tmp = TCoreAPI.Util.ReadString(symbol_ss_spd[2], strikeKey, "", file_path);
                                                // For index 10, the candidate's code must be named
                                                // in a "^" key built from the first leg, such as
                                                // "<p4>^<code>", and that key's value must list the
                                                // strategy.
                                                if (tmp.Contains(strategy.ToString()) && strikeKey == p4 + "^" + symbol_ss[3])
                                                {
                                                    // Uses the same opposite-side rule as index 9.
                                                    if (cbi2.Content.ToString().StartsWith("+"))
                                                    {
                                                        if (qty_short > 0)
                                                        {
                                                            // 期貨反選跨期正套利長期部位
                                                            // ex symbol1選期指數近月多單部位, symbol2就選期指數遠月空單部位
                                                            ComboBoxItem cbi = new ComboBoxItem();
                                                            cbi.Tag = pd;
                                                            cbi.Content = "-" + qty_short + " " + pd.Product;
                                                            comboBox_symbol2.Items.Add(cbi);
                                                        }
                                                    }
                                                    else if (cbi2.Content.ToString().StartsWith("-"))
                                                    {
                                                        if (qty_long > 0)
                                                        {
                                                            // 期貨正選跨期正套利短期部位
                                                            // ex symbol1選期指數近月空單部位, symbol2就選期指數遠月多單部位
                                                            ComboBoxItem cbi = new ComboBoxItem();
                                                            cbi.Tag = pd;
                                                            cbi.Content = "+" + qty_long + " " + pd.Product;
                                                            comboBox_symbol2.Items.Add(cbi);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //TC.O.TX.201907M
                                    if (list_product.Contains(p1) && pd.IsShow == true && qty > 0 && pd.CallPut == ""
                                        && pd.Exchange == spd.Exchange)
                                    {
                                        // Index 8 may pair a position with itself, for long
                                        // against short. Every other strategy skips the same
                                        // object.
                                        if (strategy != 8 && (object)pd == (object)spd)
                                        {
                                            // This is a reference comparison on the position
                                            // objects, so two distinct objects with equal fields
                                            // are both still allowed.
                                            continue;
                                        }

                                        bool add = false;
                                        if (strategy == 8)
                                        {
                                            // Index 8 needs the same code and month. With the
                                            // self-pair allowance, the first leg's own position
                                            // can appear here as the short side when it has free
                                            // short quantity.
                                            if (symbol_ss[3] == symbol_ss_spd[3] && pd.Month == spd.Month)
                                            {
                                                add = true;
                                            }
                                        }
                                        else if (strategy == 10)
                                        {
                                            if (symbol_ss[3] != symbol_ss_spd[3] && pd.Month == spd.Month)
                                            {
                                                add = true;
                                            }
                                        }
                                        else if (strategy == 11 || strategy == 12)
                                        {
                                            // For indexes 11 and 12, the second leg must be the
                                            // first leg's underlying future.
                                            if (spd.Underlying == pd.Symbol)
                                            {
                                                // The underlying is compared to the whole candidate
                                                // symbol, so the first leg's Underlying must hold a
                                                // full symbol string for a match.
                                                add = true;
                                            }
                                        }

                                        if (add)
                                        {
                                            ComboBoxItem cbi = new ComboBoxItem();
                                            cbi.Tag = pd;

                                            if (longShort == "L")
                                            {
                                                cbi.Content = "+" + qty + " " + pd.Product;
                                            }
                                            else if (longShort == "S")
                                            {
                                                cbi.Content = "-" + qty + " " + pd.Product;
                                            }
                                            comboBox_symbol2.Items.Add(cbi);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // 20190815 初始化，只要有選商品，symbol2就是第一項部位的下拉
                    if (comboBox_symbol2.Items.Count > 0)
                    {
                        // Selecting the first item raises the second-leg handler, which fills the
                        // second info texts and recomputes the quantity cap.
                        comboBox_symbol2.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        /// <summary>
        /// Shows the first leg's point value, call or put type and side, labels its strike as low
        /// or high for the strategy, then recomputes the cap and rebuilds the second leg.
        /// </summary>
        private void ComboBox_symbol1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cbi1 = comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (cbi1 != null && cbi1.Tag != null)
                {
                    PositionData pd = cbi1.Tag as PositionData;

                    // The point value is looked up per symbol and shown as returned, without
                    // parsing.
                    string PointValue = Util.GetInstrumentInfo(pd.Symbol).PointValue;
                    text_symbolinfo1.Text = Func.GetResource("PositionAssembleSettingWindow.k03", "PointValue:").ToString();
                    text_pointValue1.Text = PointValue;

                    // Call text uses the OM_FG_Up brush and put text uses OM_FG_Down. Futures get
                    // blank padding instead.
                    if (pd.CallPut == "C")
                    {
                        text_callPut1.Text = Func.GetResource("PositionAssembleSettingWindow.k04", "Call").ToString();
                        text_callPut1.Foreground = Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                    }
                    else if (pd.CallPut == "P")
                    {
                        text_callPut1.Text = Func.GetResource("PositionAssembleSettingWindow.k05", "Put").ToString();
                        text_callPut1.Foreground = Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                    }
                    else
                    {
                        text_callPut1.Text = "　　";
                    }

                    // The side comes from the sign of the item text: "+" is long, and anything
                    // else is short.
                    if (cbi1.Content.ToString().StartsWith("+"))
                    {
                        text_longShort1.Text = Func.GetResource("PositionAssembleSettingWindow.k06", "Long").ToString();
                        text_longShort1.Foreground = Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                    }
                    else
                    {
                        text_longShort1.Text = Func.GetResource("PositionAssembleSettingWindow.k07", "Short").ToString();
                        text_longShort1.Foreground = Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                    }

                    // These labels mirror the strike rule in SelectSymbol2. For index 0 outside
                    // DCE/GFEX the second leg must have the higher strike, so this leg gets the
                    // k09 (Low) text and the second leg gets k08 (High).
                    switch (comboBox_strategy.SelectedIndex)
                    {
                        case 0:
                            if (pd.Symbol.Contains(".DCE") || pd.Symbol.Contains(".GFEX"))
                            {
                                //看高看低要區分
                                if (pd.CallPut == "C")
                                {
                                    text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                                }
                                else if (pd.CallPut == "P")
                                {
                                    text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                                }
                            }
                            else
                            {
                                text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                            }
                            break;
                        case 1:
                            text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                            break;
                        case 2:
                            if (pd.Symbol.Contains(".DCE") || pd.Symbol.Contains(".GFEX"))
                            {
                                //看高看低要區分
                                if (pd.CallPut == "C")
                                {
                                    text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                                }
                                else if (pd.CallPut == "P")
                                {
                                    text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                                }
                            }
                            else
                            {
                                text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                            }
                            break;
                        case 3:
                            text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                            break;
                        case 4:
                            text_strikePrice1.Text = "　　　　";
                            break;
                        case 5:
                            // For index 5 the DCE/GFEX label is Low, matching the higher-strike
                            // short call that SelectSymbol2 requires for the second leg there.
                            if (pd.Symbol.Contains(".DCE.") || pd.Symbol.Contains(".GFEX."))
                            {
                                text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                            }
                            else
                            {
                                text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                            }
                            break;
                        case 6:
                            text_strikePrice1.Text = "　　　　";
                            break;
                        case 7:
                            text_strikePrice1.Text = "　　　　";
                            break;
                        case 8:
                            text_strikePrice1.Text = "　　　　";
                            break;
                        case 9:
                            text_strikePrice1.Text = "　　　　";
                            break;
                        case 10:
                            text_strikePrice1.Text = "　　　　";
                            break;
                        case 11:
                            text_strikePrice1.Text = "　　　　";
                            break;
                        case 12:
                            text_strikePrice1.Text = "　　　　";
                            break;
                        case 13:
                            text_strikePrice1.Text = "　　　　";
                            break;
                        case 14:
                            text_strikePrice1.Text = "　　　　";
                            break;
                    }
                }
                else
                {
                    // With no first leg, all five info texts are cleared.
                    text_symbolinfo1.Text = "";
                    text_pointValue1.Text = "";
                    text_callPut1.Text = "";
                    text_longShort1.Text = "";
                    text_strikePrice1.Text = "";
                }

                // 20200313 處理選策略, 商品後立刻更爽qty, 用select1
                SetQtyMax();

                // SetQtyMax above still sees the old second leg. When SelectSymbol2 selects a new
                // second item, the second-leg handler runs SetQtyMax again with both new legs.
                SelectSymbol2();
            }
            catch (Exception ex)
            {
                // Logged. The info texts may already be updated while the second list is not.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        private void ComboBox_symbol2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                PositionData spd = null;
                ComboBoxItem cbi1 = comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (cbi1 != null && cbi1.Tag != null)
                {
                    spd = cbi1.Tag as PositionData;
                }

                // Shows the second leg's point value, type, side and strike label, which mirror
                // the strike rule used to list it.
                ComboBoxItem cbi2 = comboBox_symbol2.SelectedItem as ComboBoxItem;
                if (cbi2 != null && cbi2.Tag != null)
                {
                    PositionData pd = cbi2.Tag as PositionData;

                    string PointValue = Util.GetInstrumentInfo(pd.Symbol).PointValue;
                    text_symbolinfo2.Text = Func.GetResource("PositionAssembleSettingWindow.k03", "PointValue:").ToString();
                    text_pointValue2.Text = PointValue;

                    if (pd.CallPut == "C")
                    {
                        text_callPut2.Text = Func.GetResource("PositionAssembleSettingWindow.k04", "Call").ToString();
                        text_callPut2.Foreground = Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                    }
                    else if (pd.CallPut == "P")
                    {
                        text_callPut2.Text = Func.GetResource("PositionAssembleSettingWindow.k05", "Put").ToString();
                        text_callPut2.Foreground = Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                    }
                    else
                    {
                        text_callPut2.Text = "　　";
                    }

                    // The side comes from the sign of the item text, as for the first leg.
                    if (cbi2.Content.ToString().StartsWith("+"))
                    {
                        text_longShort2.Text = Func.GetResource("PositionAssembleSettingWindow.k06", "Long").ToString();
                        text_longShort2.Foreground = Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                    }
                    else
                    {
                        text_longShort2.Text = Func.GetResource("PositionAssembleSettingWindow.k07", "Short").ToString();
                        text_longShort2.Foreground = Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                    }

                    switch (comboBox_strategy.SelectedIndex)
                    {
                        case 0:
                            if (pd.Symbol.Contains(".DCE") || pd.Symbol.Contains(".GFEX"))
                            {
                                //看高看低要區分
                                if (pd.CallPut == "C")
                                {
                                    text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                                }
                                else if (pd.CallPut == "P")
                                {
                                    text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                                }
                            }
                            else
                            {
                                // For index 0 outside DCE/GFEX, the second leg is the higher
                                // strike, matching the "H" rule in SelectSymbol2.
                                text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                            }
                            break;
                        case 1:
                            text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                            break;
                        case 2:
                            if (pd.Symbol.Contains(".DCE") || pd.Symbol.Contains(".GFEX"))
                            {
                                //看高看低要區分
                                if (pd.CallPut == "P")
                                {
                                    text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                                }
                                else if (pd.CallPut == "C")
                                {
                                    text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                                }
                            }
                            else
                            {
                                text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                            }
                            break;
                        case 3:
                            text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                            break;
                        case 4:
                            text_strikePrice2.Text = "　　　　";
                            break;
                        case 5:
                            if (pd.Symbol.Contains(".DCE.") || pd.Symbol.Contains(".GFEX."))
                            {
                                text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                            }
                            else
                            {
                                text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                            }
                            break;
                        // Single-leg strategies clear the second leg's info texts.
                        case 6:
                        case 7:
                            text_symbolinfo2.Text = "";
                            text_pointValue2.Text = "";
                            text_callPut2.Text = "";
                            text_longShort2.Text = "";
                            text_strikePrice2.Text = "";
                            break;
                        case 8:
                            text_strikePrice2.Text = "　　　　";
                            break;
                        case 9:
                            text_strikePrice2.Text = "　　　　";
                            break;
                        case 10:
                            text_strikePrice2.Text = "　　　　";
                            break;
                        case 11:
                            text_strikePrice2.Text = "　　　　";
                            break;
                    }
                }
                else
                {
                    text_symbolinfo2.Text = "";
                    text_pointValue2.Text = "";
                    text_callPut2.Text = "";
                    text_longShort2.Text = "";
                    text_strikePrice2.Text = "";
                }

                // Recomputes the cap with the newly selected second leg.
                SetQtyMax();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        //用來控制comparebox選項出來組合下數量限制
        private void SetQtyMax()
        {
            // Caps the quantity box at the usable size of the selected legs and enables OK only
            // when that cap is positive. Single-leg indexes 6 and 7 use the first leg alone, and
            // every other index uses the smaller of the two legs.
            try
            {
                int sqty = 0;
                int sqty1 = 0;

                ComboBoxItem cbi1 = comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (cbi1 != null && cbi1.Tag != null)
                {
                    PositionData pd1 = cbi1.Tag as PositionData;
                    string content = cbi1.Content.ToString();
                    //+273 myContent
                    string[] content_ss = content.Split(' ');
                    // The quantity is read back from the item text ("+273 name" or "-273 name").
                    // The leading sign is parsed and then dropped by Math.Abs, so item text has to
                    // keep the "<sign><qty> <product>" format for this to work.
                    int.TryParse(content_ss[0], out sqty);
                    sqty = Math.Abs(sqty);
                }

                ComboBoxItem cbi2 = comboBox_symbol2.SelectedItem as ComboBoxItem;
                if (cbi2 != null && cbi2.Tag != null)
                {
                    PositionData pd2 = cbi2.Tag as PositionData;
                    string content = cbi2.Content.ToString();
                    string[] content_ss = content.Split(' ');
                    // Text whose first word is not a number parses as 0, which disables the
                    // quantity box and OK below.
                    int.TryParse(content_ss[0], out sqty1);
                    sqty1 = Math.Abs(sqty1);
                }

                int strategy = comboBox_strategy.SelectedIndex;
                // With index 6 or 7, the second leg's quantity is ignored even if one is selected.
                if (strategy == 6 || strategy == 7)
                {
                    if (sqty > 0)
                    {
                        intUpDown_qty.IsEnabled = true;
                        intUpDown_qty.Maximum = 1;
                        // Maximum is first set to 1 and then to the real cap, so the control sees
                        // a change of Maximum even when the cap matches the old value. Value then
                        // takes the cap, so the quantity starts at the largest allowed amount.
                        intUpDown_qty.Maximum = sqty;
                        intUpDown_qty.Value = intUpDown_qty.Maximum;
                        btn_ok.IsEnabled = true;
                    }
                    else
                    {
                        // With no usable quantity, the box is set to 0 and disabled, and OK is
                        // disabled so nothing can be sent.
                        intUpDown_qty.IsEnabled = false;
                        intUpDown_qty.Maximum = 0;
                        intUpDown_qty.Maximum = 0;
                        intUpDown_qty.Value = 0;
                        btn_ok.IsEnabled = false;
                    }
                }
                else
                {
                    // Both legs need a positive quantity. A zero on either side disables the
                    // request.
                    if (sqty > 0 && sqty1 > 0)
                    {
                        intUpDown_qty.IsEnabled = true;
                        intUpDown_qty.Maximum = 1;
                        // Both legs must be filled in the same amount, so the cap is the smaller
                        // of the two leg quantities. For example, +5 on leg one and -3 on leg two
                        // allow at most 3.
                        intUpDown_qty.Maximum = Math.Min(sqty, sqty1);
                        intUpDown_qty.Value = intUpDown_qty.Maximum;
                        btn_ok.IsEnabled = true;
                    }
                    else
                    {
                        intUpDown_qty.IsEnabled = false;
                        intUpDown_qty.Maximum = 0;
                        intUpDown_qty.Maximum = 0;
                        intUpDown_qty.Value = 0;
                        btn_ok.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        /// <summary>
        /// Builds the OPTCOMB query from the selected legs, strategy and quantity, sends it through
        /// the trade API for the first leg's account, and closes the window. Each early return logs
        /// the reason and leaves the window open.
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PositionData pd1 = null;
                ComboBoxItem cbi11 = comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (cbi11 != null && cbi11.Tag != null)
                {
                    pd1 = cbi11.Tag as PositionData;
                }

                PositionData pd2 = null;
                ComboBoxItem cbi12 = comboBox_symbol2.SelectedItem as ComboBoxItem;
                if (cbi12 != null && cbi12.Tag != null)
                {
                    pd2 = cbi12.Tag as PositionData;
                }


                // No strategy selected means there is no combo code to send.
                int strategy = comboBox_strategy.SelectedIndex;
                if (strategy < 0)
                {
                    Func.SystemLogger(Define.LogStatus.NG, this, "[Btn_ok_Click] strategy<0 strategy=" + strategy);
                    return;
                }


                // Indexes 6 and 7 use a single leg. Every other index needs a position in both
                // legs before a request can be built.
                if (strategy == 6 || strategy == 7)
                {
                    if (pd1 == null)
                    {
                        Func.SystemLogger(Define.LogStatus.NG, this, "[Btn_ok_Click] pd1 is null strategy=" + strategy);
                        return;
                    }
                }
                else
                {
                    if (pd1 == null || pd2 == null)
                    {
                        Func.SystemLogger(Define.LogStatus.NG, this, "[Btn_ok_Click] pd1 & pd2 are null strategy=" + strategy);
                        return;
                    }
                }

                string buf = "";
                // Built from the first leg in hyphen form. This value is also appended to the
                // sent-request log line.
                string broker_acc = pd1.BrokerID + "-" + pd1.Account;
                switch (strategy)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                        // 20200313 防止新事件傳入錯誤參數

                        if (pd1 == null || pd2 == null)
                        {
                            return;
                        }

                        // Sides default to 0, which is sent as is when an item text starts with
                        // neither sign.
                        int longShortA = 0, longShortB = 0;
                        // The side sent to the broker is read from the sign at the start of the
                        // item text: "+" gives 1 (long) and "-" gives 2 (short). Any other first
                        // character leaves the side at 0.
                        if (cbi11.Content.ToString().StartsWith("+"))
                        {
                            longShortA = 1;
                        }
                        else if (cbi11.Content.ToString().StartsWith("-"))
                        {
                            longShortA = 2;
                        }
                        if (cbi12.Content.ToString().StartsWith("+"))
                        {
                            longShortB = 1;
                        }
                        else if (cbi12.Content.ToString().StartsWith("-"))
                        {
                            longShortB = 2;
                        }

                        // Example: a first item "+5 A" and a second item "-3 B" give "SYMBOLA="
                        // plus A's symbol, "&SYMBOLB=" plus B's symbol, then "&SIDEA=1&SIDEB=2".
                        buf = ("SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=" + longShortA + "&SIDEB=" + longShortB);
                        break;
                    // Single-leg requests use SYMBOL and SIDE instead of the A/B pairs.
                    case 6:
                        if (pd1 == null)
                        {
                            return;
                        }

                        // Index 6 sends side 2 and index 7 sends side 1, both on the single leg's
                        // symbol.
                        buf = ("SYMBOL=" + pd1.Symbol + "&SIDE=2");
                        break;
                    case 7:
                        if (pd1 == null)
                        {
                            return;
                        }
                        buf = ("SYMBOL=" + pd1.Symbol + "&SIDE=1");
                        break;
                }

                int actionType = 1;
                // For index 7, a symbol containing ".SZSE." sends action type 2 instead of 1.
                if (strategy == 7 && pd1.Symbol.Contains(".SZSE."))
                {
                    actionType = 2;
                }
                // Value is the quantity box value, which SetQtyMax set to the cap unless the user
                // lowered it.
                buf += ("&VOLUME=" + intUpDown_qty.Value + "&ACTIONTYPE=" + actionType);
                // strategy + 1 is the 1-based combo code. For indexes 0 and 2 on DCE/GFEX symbols,
                // the code depends on whether the first leg is a call or a put. Otherwise the code
                // is simply the index plus one, so index 4 sends OPTCOMB_CODE=5.
                if (strategy + 1 == 1 && (pd1.Symbol.Contains(".DCE") || pd1.Symbol.Contains(".GFEX")))
                {
                    //看高看低要區分
                    if (pd1.CallPut == "C")
                    {
                        // For index 0 on DCE/GFEX, a call first leg sends code 1 and a put sends
                        // 2. Any other type adds no code at all.
                        buf += "&OPTCOMB_CODE=1";
                    }
                    else if (pd1.CallPut == "P")
                    {
                        buf += "&OPTCOMB_CODE=2";
                    }
                }
                else if (strategy + 1 == 3 && (pd1.Symbol.Contains(".DCE") || pd1.Symbol.Contains(".GFEX")))
                {
                    //看高看低要區分
                    if (pd1.CallPut == "P")
                    {
                        // For index 2 on DCE/GFEX, a put sends 3 and a call sends 4, the reverse
                        // order of index 0.
                        buf += "&OPTCOMB_CODE=3";
                    }
                    else if (pd1.CallPut == "C")
                    {
                        buf += "&OPTCOMB_CODE=4";
                    }
                }
                else
                {
                    buf += ("&OPTCOMB_CODE=" + (strategy + 1));
                }
                // HedgeFlag2 is added only when there is a second leg, so single-leg requests
                // carry one flag.
                buf += "&HedgeFlag=" + pd1.HedgeFlag;
                if (pd2 != null)
                {
                    // The second hedge flag comes from the second leg's position, which may differ
                    // from the first.
                    buf += "&HedgeFlag2=" + pd2.HedgeFlag;
                }

                // The quantity is checked only after the request string is built. A zero or
                // negative quantity still returns before anything is sent.
                if (intUpDown_qty.Value <= 0)
                {
                    // Logged, and the window stays open so the quantity can be corrected.
                    Func.SystemLogger(Define.LogStatus.NG, this, "[Btn_ok_Click] qty<=0 strategy=" + strategy);
                    return;
                }

                //案確認鈕 送出
                int status = 1;
                // Only the first leg's broker and account are used as the target. Both legs come
                // from lists filtered to the selected account, so they share it.
                ToggleButtons.TradeAPI.GeneralQuery(status, "OPTCOMB", buf, 1, broker_acc);
                // The request is logged at NG level with the full query and account, and the
                // window then closes at once without waiting for a reply.
                Func.SystemLogger(Define.LogStatus.NG, this, "建立組合 TradeAPI.GeneralQuery OPTCOMB " + buf + " " + broker_acc);
                this.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);  //Log
            }
        }

        private void intUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            // Each key release runs Common.CheckInputValueVaild on the quantity control.
            Common.CheckInputValueVaild(sender);
        }
    }
}
