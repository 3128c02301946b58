/*
 * Shows a risk-position query for one broker account in a WPF DataGrid. The user picks an account
 * in comboBox_account, whose item Tags hold account keys, and btn_query_Click sends one
 * QueryRiskPosition request per sub-account through ToggleButtons.TradeAPI.GeneralQuery. Replies
 * come back as framework messages to OnFrameworkMessageEx. A result names a text file that
 * ShowDataFromFile parses into CommonGenerayQueryData rows, and an error text is turned into a
 * dialog by ShowQueryFaileMessageWindow. The selected key m_broker_acc and the RiskPositionDatas
 * collection are shared by these paths, and the query, an account change and an account fallback
 * each replace the collection and unbind the grid before new rows arrive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using TCoreAPI;
using I4Framework;
using Xceed.Wpf.Toolkit;


using Microsoft.Win32;
using static I4Framework.Define;
using System.Configuration;


namespace Order
{
    /// <summary>
    /// RiskPosition.xaml 的互動邏輯
    /// </summary>
    public partial class RiskPosition : UserControl
    {
        /// <summary>
        /// Key of the selected broker account. Empty means nothing is selected, and a query click
        /// then does nothing beyond clearing the grid.
        /// </summary>
        string m_broker_acc = "";

        /// <summary>
        /// This collection is replaced rather than cleared on each reset, and the grid is bound to
        /// it only when ItemsSource is null. Every sub-account file from one query therefore
        /// appends to the same fresh list.
        /// </summary>
        ObservableCollection<CommonGenerayQueryData> RiskPositionDatas = new ObservableCollection<CommonGenerayQueryData>();

        /// <summary>
        /// Loaded can fire again when the control is re-attached, for example on a tab switch. This
        /// flag keeps the message registration and tab setup to one run.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Sets up what must exist before the control is shown: the grid's font size and row height
        /// from app properties, the overlay background for the dark theme, the account and size
        /// message subscriptions, and the grid's context menu. Nothing here reads the account list.
        /// That first happens in UserControl_Loaded through OnAccountUpdate, or earlier if an
        /// account update message arrives first.
        /// </summary>
        public RiskPosition()
        {
            // The named elements used below, such as myDataGrid, border_loading and
            // comboBox_account, are created by this call. Every statement that touches them has to
            // follow it.
            InitializeComponent();

            Common.SetRenderModeSoftwareOnly(this);

            // These defaults are kept for readability only. int.TryParse overwrites the out value
            // with 0 when it fails.
            int fs = 14;
            int rh = 30;
            // Both settings are read once, at construction. A later change to the app property
            // does not resize an existing grid; only an OrderManager_SizeChange message does that.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fs);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rh);
            // This catches both a failed parse and a non-positive setting. For example, "abc"
            // parses to 0 and falls back to 14, and "-5" also falls back to 14.
            if (fs <= 0) fs = 14;
            if (rh <= 0) rh = 30;
            // These are only starting sizes. A size message later sets both properties again and
            // then re-measures every column at idle priority.
            this.myDataGrid.FontSize = fs;
            this.myDataGrid.RowHeight = rh;

            // Only the loading overlay gets a theme-specific brush. If the MainPageBG lookup does
            // not give a SolidColorBrush, the as cast yields null and that null is what gets
            // assigned to the background.
            if (Common.AppExtendedResources == "Dark")
            {
                this.border_loading.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }

            // Account and size messages are registered at construction so they arrive even before
            // the control is first loaded. The query result and error messages are registered on
            // first load.
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate");
            Func.RegisterMessage(this, "OrderManager_SizeChange");

            // The menu is built once per control instance and stays attached to the grid.
            // CreateContentMenu always returns a menu object, even when building its entry fails,
            // so this assignment never stores null.
            this.myDataGrid.ContextMenu = CreateContentMenu();
        }

        /// <summary>
        /// Runs the one-time setup on the first Loaded event only. Later Loaded events skip
        /// everything, including the account rebuild, because account changes after that point
        /// reach the control through the OrderManager_OnAccountUpdate message registered in the
        /// constructor.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.isFirstLoad == true)
                {
                    // The flag is cleared before the registrations and tab setup. If any later
                    // step here throws, the exception is logged and the setup is not tried again
                    // on the next Loaded event.
                    this.isFirstLoad = false;

                    // Query results and errors reach this control only through
                    // OnFrameworkMessageEx after these registrations.
                    Func.RegisterMessage(this, "OrderManager_QueryRiskPosition");
                    Func.RegisterMessage(this, "OrderManager_QueryRiskPosition_Error");

                    // Header and visibility are set only when the control is hosted directly in a
                    // TabItem. The tab is made visible only when the stored flag is exactly "1";
                    // any other value leaves its visibility unchanged.
                    if (this.Parent != null && this.Parent is TabItem)
                    {
                        TabItem tab = this.Parent as TabItem;
                        if (tab != null)
                        {
                            tab.Header = Func.GetResource("OrderManagerPage.k26", "应急结算").ToString();// "应急结算";
                            string t = Func.GetAppGlobalPermanentData("EnableRiskPosition", "0");
                            if (t == "1")
                            {
                                tab.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }


                    // This first rebuild fills the selector from the accounts that already exist.
                    // Without it the combo box would stay empty until the next
                    // OrderManager_OnAccountUpdate message, and a query click would find no
                    // account.
                    OnAccountUpdate();

                }
            }
            catch (Exception ex)
            {
                // Like every handler in this control, the catch only writes the message and stack
                // trace to the system log. Nothing is rethrown, so the UI keeps whatever state was
                // reached before the failure.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Rebuilds the account list from Common.accountMap. It keeps the previous selection when
        /// that account still exists, and otherwise falls back to the first account and resets the
        /// grid.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                // The handler is detached so that Items.Clear and the SelectedIndex changes below
                // do not clear the grid. When the old account is still present, its shown data
                // survives the rebuild.
                this.comboBox_account.SelectionChanged -= comboBox_account_SelectionChanged;

                // Stays -1 unless an item's Tag equals the key that was selected before the
                // rebuild. That value picks between keeping the old view unchanged and the
                // fallback branch below, which also resets the grid.
                int toSelectIndex = -1;

                // With the handler detached, the clear does not touch m_broker_acc. The field
                // still holds the previous key for the comparison inside the loop.
                this.comboBox_account.Items.Clear();
                // Items are added in the order in which Common.accountMap enumerates its keys.
                // That order decides which account the fallback picks as the first item.
                foreach (string broker_acc in Common.accountMap.Keys)
                {
                    string account = "";

                    // Display name priority: a configured show-name first, then the full account
                    // for "1998_" and "1999_" accounts, then the part after the first '-'.
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(broker_acc))
                    {
                        account = ToggleButtons.dict_brokerAcc_showName[broker_acc];
                    }
                    else if (Common.accountMap[broker_acc].Account.StartsWith("1998_") || Common.accountMap[broker_acc].Account.StartsWith("1999_"))
                    {
                        account = Common.accountMap[broker_acc].Account;
                    }
                    else
                    {
                        // For "X-Y" this shows "Y". For "A-B-C" it shows only "B", and a name
                        // without '-' is shown whole.
                        string[] name_temp = Common.accountMap[broker_acc].Account.Split('-');
                        // A key whose account ends in '-', such as "X-", splits into "X" and "",
                        // so the item is shown with empty text while its Tag still holds the full
                        // key.
                        if (name_temp.Length > 1)
                        {
                            account = name_temp[1];
                        }
                        else
                        {
                            account = Common.accountMap[broker_acc].Account;
                        }
                    }

                    ComboBoxItem it = new ComboBoxItem();
                    it.Content = account;
                    // The Tag holds the broker account key. Selection handling and the query read
                    // the key from here, not the shown text.
                    it.Tag = broker_acc;
                    this.comboBox_account.Items.Add(it);

                    // The comparison uses the key, not the shown text. Two accounts shown under
                    // the same name are still told apart, and only the exact previous key is
                    // restored.
                    if (this.m_broker_acc == broker_acc)
                    {
                        // The item was just appended, so this is the last index, Items.Count - 1,
                        // at the time of the check.
                        toSelectIndex = this.comboBox_account.Items.IndexOf(it);
                    }
                }

                // The previous account was found again, so the grid and its data are left as they
                // were.
                if (toSelectIndex >= 0)
                {
                    // m_broker_acc already equals this item's Tag, so only the visible selection
                    // is restored. The bound collection and the overlay state are left exactly as
                    // they were.
                    this.comboBox_account.SelectedIndex = toSelectIndex;
                }
                else
                {
                    if (this.comboBox_account.Items.Count > 0)
                    {
                        // Because the SelectionChanged handler is detached, selecting index 0 does
                        // not update m_broker_acc. The key is therefore read from the first item's
                        // Tag directly here.
                        this.comboBox_account.SelectedIndex = 0;
                        ComboBoxItem cbi = this.comboBox_account.Items[0] as ComboBoxItem;
                        m_broker_acc = cbi.Tag.ToString();
                    }
                    else
                    {
                        // With no accounts the key is emptied. A later error dialog then shows its
                        // text with no account prefix, because the prefix is added only for a
                        // non-empty key.
                        m_broker_acc = "";
                    }

                    // The selection fell back to another account or to none, so data for the old
                    // account is dropped.
                    this.myDataGrid.ItemsSource = null;
                    this.RiskPositionDatas = new ObservableCollection<CommonGenerayQueryData>();
                    // Hiding the overlay here means a query still running for the previous account
                    // no longer shows as loading. Its late result files are then dropped by the
                    // sub-account check in ShowDataFromFile.
                    this.border_loading.Visibility = Visibility.Collapsed;
                }

                // This re-attaches the handler on the normal path only. If an exception is thrown
                // above, the handler stays detached until the next successful rebuild.
                this.comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends one QueryRiskPosition request per sub-account of the selected broker account.
        /// Results come back later as messages, each naming a file that is loaded by
        /// ShowDataFromFile.
        /// </summary>
        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid is reset before the empty-account check, so a click with no account
                // still clears old results.
                this.myDataGrid.ItemsSource = null;
                this.RiskPositionDatas = new ObservableCollection<CommonGenerayQueryData>();

                if (this.m_broker_acc == "") return;

                // The loading overlay stays visible until a result file or an error message is
                // handled. It is also hidden when the account changes.
                this.border_loading.Visibility = Visibility.Visible;
                // The GIF path is relative to the application's site of origin.
                // Prop.AppDictionariesRPath is joined to "Images/loading.gif" without a separator,
                // so it must end with one, or be empty, for the path to reach that file.
                string images_dir = Prop.AppDictionariesRPath;
                this.image_loading.GifSource = "pack://siteoforigin:,,,/" + images_dir + "Images/loading.gif";

                // The list comes from the account key selected at click time. If it is empty, no
                // request is sent and this method does not hide the overlay it has just shown.
                List<string> br_accs = Common.GetSubBrokerAccountList(m_broker_acc);
                foreach(string br_acc in br_accs)
                {
                    string param = "";
                    int update_once_only = 1;
                    // Each request names one sub-account as its last argument. ShowDataFromFile
                    // later accepts a result file only if its base name equals one of the keys in
                    // this same list, recomputed from m_broker_acc when the file arrives. Every
                    // accepted file appends its rows to the collection created above, because the
                    // collection is replaced only on a reset.
                    ToggleButtons.TradeAPI.GeneralQuery(update_once_only, "QueryRiskPosition", param, 1, br_acc);
                    Func.SystemLogger(LogStatus.DEBUG, this, "TradeAPI.GeneralQuery QueryRiskPosition " + br_acc + " param=" + param);
                }
                



            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Any change of account drops the shown rows and hides the loading overlay. A query still
        /// in flight for the old account is then ignored, because its file name will not match the
        /// new sub-accounts.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The key is emptied when nothing is chosen, so later result files match no
                // sub-account and error dialogs no longer name the old account.
                if (this.comboBox_account.SelectedItem == null)
                {
                    this.m_broker_acc = "";
                }
                else
                {
                    ComboBoxItem cbi = this.comboBox_account.SelectedItem as ComboBoxItem;
                    // Reading the Tag rather than the Content gives the account key that the
                    // sub-account lookup, the file check and the error dialog all work with.
                    this.m_broker_acc = cbi.Tag.ToString();
                }

                this.myDataGrid.ItemsSource = null;
                this.RiskPositionDatas = new ObservableCollection<CommonGenerayQueryData>();
                this.border_loading.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private Dictionary<string, string> dict_query_file_order = new Dictionary<string, string>();
        private Dictionary<string, string> dict_query_file_filled = new Dictionary<string, string>();
        

        /// <summary>
        /// Loads one result file into the grid.
        /// </summary>
        private void ShowDataFromFile(string file)
        {
            Logger.Debug(this, "[ShowDataFromFile] file=" + file);
            try
            {
                if (File.Exists(file))
                {
                    FileInfo fi = new FileInfo(file);
                    // The extension text is removed to get the base name. For example, "B-1.txt"
                    // gives "B-1", which is then compared with the sub-account keys of the current
                    // selection.
                    string file_name = fi.Name.Replace(fi.Extension, "");
                    string[] name_temp = file_name.Split('_');
                    string broker_acc = file_name;

                    // The sub-account list is rebuilt from the key selected now, not from the one
                    // the query was sent for, so the check follows the current selection.
                    List<string> br_accs = Common.GetSubBrokerAccountList(m_broker_acc);
                    // This filters out files for accounts no longer selected, for example results
                    // that arrive after the user switched accounts.
                    if (br_accs.Contains(broker_acc))
                    {

                        // After the read loop, this holds the field count of the last data row,
                        // not the maximum over all rows. It decides which columns stay visible.
                        int columns = 0;

                        // StreamReader(path) decodes the file as UTF-8 unless a byte order mark
                        // names another encoding. The using block disposes the reader even when a
                        // line throws part way through.
                        using (StreamReader sr = new StreamReader(file))
                        {
                            String line;

                            // Each line is classified by its first characters. An empty line is
                            // neither skipped nor a header, so it becomes a data row of one empty
                            // field. It adds a blank row and sets columns to 1.
                            while ((line = sr.ReadLine()) != null)
                            {
                                // This check must come before the single "*" test, because "**"
                                // lines also start with "*".
                                if (line.StartsWith("**"))
                                {
                                    // Lines starting with "**" are dropped entirely. They neither
                                    // label columns nor add rows, and they do not change the
                                    // columns count.
                                    continue;
                                }
                                else if (line.StartsWith("*"))
                                {
                                    // The leading '*' is dropped and the rest is split on commas.
                                    // For example, "*Code,Qty,Price" gives three headers, which
                                    // label columns 0 to 2 in that order.
                                    string[] headers = line.Substring(1).Split(',');
                                    for (int column = 0; column < headers.Length; column++)
                                    {
                                        string header = headers[column];
                                        // The grid must already have at least as many columns as
                                        // there are headers, or the indexer throws and the rest of
                                        // the file is abandoned.
                                        myDataGrid.Columns[column].Header = header;
                                        myDataGrid.Columns[column].Visibility = Visibility.Visible;
                                        // Auto width lets each labelled column size to its header
                                        // and cells. It also undoes a zero width that an earlier
                                        // header line or file may have set on the same column.
                                        myDataGrid.Columns[column].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                    }
                                    // Columns past the header count get zero width here. Their
                                    // visibility is set again after the whole file is read, based
                                    // on the data width.
                                    for (int left = headers.Length; left < myDataGrid.Columns.Count - 1; left++)
                                    {
                                        myDataGrid.Columns[left].Visibility = Visibility.Collapsed;
                                        myDataGrid.Columns[left].Width = new DataGridLength(0);
                                    }

                                }
                                else
                                {
                                    // Fields beyond index 49 are dropped, and missing trailing
                                    // fields become empty strings. A row of 3 fields therefore
                                    // fills col0 to col2 and leaves col3 to col49 as "".
                                    string[] properties = line.Split(',');
                                    columns = properties.Length;

                                    string col0 = "";
                                    // string.Split always returns at least one element, so this
                                    // test always passes and col0 always takes the first field of
                                    // the line.
                                    if (properties.Length > 0)
                                    {
                                        col0 = properties[0];
                                        
                                    }
                                    string col1 = "";
                                    if (properties.Length > 1)
                                        col1 = properties[1];
                                    string col2 = "";
                                    if (properties.Length > 2)
                                        col2 = properties[2];
                                    string col3 = "";
                                    if (properties.Length > 3)
                                        col3 = properties[3];
                                    string col4 = "";
                                    if (properties.Length > 4)
                                        col4 = properties[4];
                                    string col5 = "";
                                    if (properties.Length > 5)
                                        col5 = properties[5];
                                    string col6 = "";
                                    if (properties.Length > 6)
                                        col6 = properties[6];
                                    string col7 = "";
                                    if (properties.Length > 7)
                                        col7 = properties[7];
                                    string col8 = "";
                                    if (properties.Length > 8)
                                        col8 = properties[8];
                                    string col9 = "";
                                    if (properties.Length > 9)
                                        col9 = properties[9];
                                    string col10 = "";
                                    if (properties.Length > 10)
                                        col10 = properties[10];
                                    string col11 = "";
                                    if (properties.Length > 11)
                                        col11 = properties[11];
                                    string col12 = "";
                                    if (properties.Length > 12)
                                        col12 = properties[12];
                                    string col13 = "";
                                    if (properties.Length > 13)
                                        col13 = properties[13];
                                    string col14 = "";
                                    if (properties.Length > 14)
                                        col14 = properties[14];
                                    string col15 = "";
                                    if (properties.Length > 15)
                                        col15 = properties[15];
                                    string col16 = "";
                                    if (properties.Length > 16)
                                        col16 = properties[16];
                                    string col17 = "";
                                    if (properties.Length > 17)
                                        col17 = properties[17];
                                    string col18 = "";
                                    if (properties.Length > 18)
                                        col18 = properties[18];
                                    string col19 = "";
                                    if (properties.Length > 19)
                                        col19 = properties[19];
                                    string col20 = "";
                                    if (properties.Length > 20)
                                        col20 = properties[20];
                                    string col21 = "";
                                    if (properties.Length > 21)
                                        col21 = properties[21];
                                    string col22 = "";
                                    if (properties.Length > 22)
                                        col22 = properties[22];
                                    string col23 = "";
                                    if (properties.Length > 23)
                                        col23 = properties[23];
                                    string col24 = "";
                                    if (properties.Length > 24)
                                        col24 = properties[24];
                                    string col25 = "";
                                    if (properties.Length > 25)
                                        col25 = properties[25];
                                    string col26 = "";
                                    if (properties.Length > 26)
                                        col26 = properties[26];
                                    string col27 = "";
                                    if (properties.Length > 27)
                                        col27 = properties[27];
                                    string col28 = "";
                                    if (properties.Length > 28)
                                        col28 = properties[28];
                                    string col29 = "";
                                    if (properties.Length > 29)
                                        col29 = properties[29];
                                    string col30 = "";
                                    if (properties.Length > 30)
                                        col30 = properties[30];
                                    string col31 = "";
                                    if (properties.Length > 31)
                                        col31 = properties[31];
                                    string col32 = "";
                                    if (properties.Length > 32)
                                        col32 = properties[32];
                                    string col33 = "";
                                    if (properties.Length > 33)
                                        col33 = properties[33];
                                    string col34 = "";
                                    if (properties.Length > 34)
                                        col34 = properties[34];
                                    string col35 = "";
                                    if (properties.Length > 35)
                                        col35 = properties[35];
                                    string col36 = "";
                                    if (properties.Length > 36)
                                        col36 = properties[36];
                                    string col37 = "";
                                    if (properties.Length > 37)
                                        col37 = properties[37];
                                    string col38 = "";
                                    if (properties.Length > 38)
                                        col38 = properties[38];
                                    string col39 = "";
                                    if (properties.Length > 39)
                                        col39 = properties[39];
                                    string col40 = "";
                                    if (properties.Length > 40)
                                        col40 = properties[40];
                                    string col41 = "";
                                    if (properties.Length > 41)
                                        col41 = properties[41];
                                    string col42 = "";
                                    if (properties.Length > 42)
                                        col42 = properties[42];
                                    string col43 = "";
                                    if (properties.Length > 43)
                                        col43 = properties[43];
                                    string col44 = "";
                                    if (properties.Length > 44)
                                        col44 = properties[44];
                                    string col45 = "";
                                    if (properties.Length > 45)
                                        col45 = properties[45];
                                    string col46 = "";
                                    if (properties.Length > 46)
                                        col46 = properties[46];
                                    string col47 = "";
                                    if (properties.Length > 47)
                                        col47 = properties[47];
                                    string col48 = "";
                                    if (properties.Length > 48)
                                        col48 = properties[48];
                                    string col49 = "";
                                    if (properties.Length > 49)
                                        col49 = properties[49];

                                    // The style is looked up for every row and may be null if the
                                    // resource is absent. In that case the qualifying columns get
                                    // a null CellStyle.
                                    var rightAlignedCellStyle = Func.GetResource("RightAlignedCellStyle", null) as Style;
                                    // Only text with a '.' after the first character that ends in
                                    // "00" is rewritten. For example, "12.500" qualifies, while
                                    // "12.5", ".500" and "1200" do not.
                                    if (col0.IndexOf('.') > 0 && col0.EndsWith("00"))
                                    {
                                        // When the text passes the test but does not parse, for
                                        // example "1.2.300", it is kept as written, yet the column
                                        // below still gets the style. decimal.TryParse reads the
                                        // text with the current culture's number format.
                                        decimal dv = 0;
                                        if (decimal.TryParse(col0, out dv))
                                        {
                                            // Only a value that parsed is replaced, by the text of
                                            // Common.Normalize's result. The field keeps its
                                            // position, so the rewritten text still goes to column
                                            // 0 of this row.
                                            col0 = Common.Normalize(dv).ToString();
                                        }
                                        // The style is set on the whole column, not on one cell,
                                        // so a single qualifying row right-aligns column 0 for
                                        // every row. No code in this control resets CellStyle, so
                                        // the alignment also stays for later files and queries.
                                        myDataGrid.Columns[0].CellStyle = rightAlignedCellStyle;
                                    }
                                    // Columns 1 to 49 repeat the same test, parse and style step,
                                    // each on its own field and its own grid column. Alignment is
                                    // therefore decided column by column.
                                    if (col1.IndexOf('.') > 0 && col1.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col1, out dv))
                                        {
                                            col1 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[1].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col2.IndexOf('.') > 0 && col2.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col2, out dv))
                                        {
                                            col2 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[2].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col3.IndexOf('.') > 0 && col3.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col3, out dv))
                                        {
                                            col3 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[3].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col4.IndexOf('.') > 0 && col4.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col4, out dv))
                                        {
                                            col4 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[4].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col5.IndexOf('.') > 0 && col5.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col5, out dv))
                                        {
                                            col5 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[5].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col6.IndexOf('.') > 0 && col6.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col6, out dv))
                                        {
                                            col6 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[6].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col7.IndexOf('.') > 0 && col7.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col7, out dv))
                                        {
                                            col7 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[7].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col8.IndexOf('.') > 0 && col8.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col8, out dv))
                                        {
                                            col8 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[8].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col9.IndexOf('.') > 0 && col9.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col9, out dv))
                                        {
                                            col9 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[9].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col10.IndexOf('.') > 0 && col10.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col10, out dv))
                                        {
                                            col10 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[10].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col11.IndexOf('.') > 0 && col11.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col11, out dv))
                                        {
                                            col11 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[11].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col12.IndexOf('.') > 0 && col12.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col12, out dv))
                                        {
                                            col12 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[12].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col13.IndexOf('.') > 0 && col13.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col13, out dv))
                                        {
                                            col13 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[13].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col14.IndexOf('.') > 0 && col14.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col14, out dv))
                                        {
                                            col14 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[14].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col15.IndexOf('.') > 0 && col15.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col15, out dv))
                                        {
                                            col15 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[15].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col16.IndexOf('.') > 0 && col16.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col16, out dv))
                                        {
                                            col16 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[16].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col17.IndexOf('.') > 0 && col17.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col17, out dv))
                                        {
                                            col17 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[17].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col18.IndexOf('.') > 0 && col18.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col18, out dv))
                                        {
                                            col18 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[18].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col19.IndexOf('.') > 0 && col19.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col19, out dv))
                                        {
                                            col19 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[19].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col20.IndexOf('.') > 0 && col20.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col20, out dv))
                                        {
                                            col20 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[20].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col21.IndexOf('.') > 0 && col21.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col21, out dv))
                                        {
                                            col21 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[21].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col22.IndexOf('.') > 0 && col22.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col22, out dv))
                                        {
                                            col22 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[22].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col23.IndexOf('.') > 0 && col23.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col23, out dv))
                                        {
                                            col23 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[23].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col24.IndexOf('.') > 0 && col24.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col24, out dv))
                                        {
                                            col24 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[24].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col25.IndexOf('.') > 0 && col25.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col25, out dv))
                                        {
                                            col25 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[25].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col26.IndexOf('.') > 0 && col26.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col26, out dv))
                                        {
                                            col26 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[26].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col27.IndexOf('.') > 0 && col27.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col27, out dv))
                                        {
                                            col27 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[27].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col28.IndexOf('.') > 0 && col28.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col28, out dv))
                                        {
                                            col28 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[28].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col29.IndexOf('.') > 0 && col29.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col29, out dv))
                                        {
                                            col29 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[29].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col30.IndexOf('.') > 0 && col30.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col30, out dv))
                                        {
                                            col30 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[30].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col31.IndexOf('.') > 0 && col31.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col31, out dv))
                                        {
                                            col31 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[31].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col32.IndexOf('.') > 0 && col32.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col32, out dv))
                                        {
                                            col32 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[32].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col33.IndexOf('.') > 0 && col33.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col33, out dv))
                                        {
                                            col33 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[33].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col34.IndexOf('.') > 0 && col34.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col34, out dv))
                                        {
                                            col34 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[34].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col35.IndexOf('.') > 0 && col35.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col35, out dv))
                                        {
                                            col35 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[35].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col36.IndexOf('.') > 0 && col36.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col36, out dv))
                                        {
                                            col36 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[36].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col37.IndexOf('.') > 0 && col37.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col37, out dv))
                                        {
                                            col37 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[37].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col38.IndexOf('.') > 0 && col38.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col38, out dv))
                                        {
                                            col38 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[38].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col39.IndexOf('.') > 0 && col39.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col39, out dv))
                                        {
                                            col39 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[39].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col40.IndexOf('.') > 0 && col40.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col40, out dv))
                                        {
                                            col40 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[40].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col41.IndexOf('.') > 0 && col41.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col41, out dv))
                                        {
                                            col41 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[41].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col42.IndexOf('.') > 0 && col42.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col42, out dv))
                                        {
                                            col42 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[42].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col43.IndexOf('.') > 0 && col43.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col43, out dv))
                                        {
                                            col43 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[43].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col44.IndexOf('.') > 0 && col44.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col44, out dv))
                                        {
                                            col44 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[44].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col45.IndexOf('.') > 0 && col45.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col45, out dv))
                                        {
                                            col45 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[45].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col46.IndexOf('.') > 0 && col46.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col46, out dv))
                                        {
                                            col46 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[46].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col47.IndexOf('.') > 0 && col47.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col47, out dv))
                                        {
                                            col47 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[47].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col48.IndexOf('.') > 0 && col48.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col48, out dv))
                                        {
                                            col48 = Common.Normalize(dv).ToString();
                                        }
                                        myDataGrid.Columns[48].CellStyle = rightAlignedCellStyle;
                                    }
                                    if (col49.IndexOf('.') > 0 && col49.EndsWith("00"))
                                    {
                                        decimal dv = 0;
                                        if (decimal.TryParse(col49, out dv))
                                        {
                                            col49 = Common.Normalize(dv).ToString();
                                        }
                                        // Setting Columns[49] needs a grid with at least 50
                                        // columns. A qualifying field past the grid's last column
                                        // throws, and the catch at the end of this method logs it
                                        // and skips the remaining steps, with the rows read so far
                                        // still in the collection.
                                        myDataGrid.Columns[49].CellStyle = rightAlignedCellStyle;
                                    }


                                    


                                    // The first constructor argument is passed as null. The 50
                                    // fields follow in column order, so fields map to grid columns
                                    // by position.
                                    RiskPositionDatas.Add(new CommonGenerayQueryData(null, col0, col1, col2, col3, col4, col5, col6, col7, col8, col9, col10,
                                                    col11, col12, col13, col14, col15, col16, col17, col18, col19, col20,
                                                    col21, col22, col23, col24, col25, col26, col27, col28, col29, col30,
                                                    col31, col32, col33, col34, col35, col36, col37, col38, col39, col40,
                                                    col41, col42, col43, col44, col45, col46, col47, col48, col49));

                                    
                                }
                            }

                            sr.Close();
                            
                        }

                        // Visibility follows the last data row's field count. For example, if that
                        // row has 12 fields, columns 0 to 11 are shown and the rest collapsed.
                        for (int column = 0; column < myDataGrid.Columns.Count; column++)
                        {
                            if (column < columns)
                            {
                                myDataGrid.Columns[column].Visibility = Visibility.Visible;
                            }
                            else
                            {
                                myDataGrid.Columns[column].Visibility = Visibility.Collapsed;
                            }
                        }

                        // Binding happens only for the first file after a reset. Later files of
                        // the same query add to the bound ObservableCollection, and its change
                        // notifications update the grid.
                        if (myDataGrid.ItemsSource == null)
                        {
                            myDataGrid.ItemsSource = RiskPositionDatas;
                        }

                        // Column headers are switched on only once there is at least one row.
                        // Before that, the grid keeps its existing header visibility.
                        if(RiskPositionDatas.Count>0)
                            this.myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;

                        // The first visual child of a templated DataGrid is its border, which
                        // wraps the ScrollViewer. Each loaded file scrolls the view back to the
                        // top.
                        Decorator border = VisualTreeHelper.GetChild(this.myDataGrid, 0) as Decorator;
                        if (border != null)
                        {
                            ScrollViewer scroll = border.Child as ScrollViewer;
                            // ScrollToTop resets only the vertical offset. The horizontal scroll
                            // position is kept between files.
                            scroll.ScrollToTop();
                        }
                    }
                }

                // The overlay is hidden after any result message, even if the file was missing or
                // belonged to another account.
                this.border_loading.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches framework messages by group name. Query results carry a file path, errors
        /// carry a response text, and size changes carry "fontSize|rowHeight".
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // Every branch compares the group name as a string. A group not listed here is ignored
            // without logging.
            try
            {
                if (Group.ToString() == "OrderManager_QueryRiskPosition")
                {
                    // A null payload is ignored, and the loading overlay then stays as it was.
                    if (MsgData != null)
                    {
                        string file = MsgData.ToString();
                        // The path is passed straight to ShowDataFromFile, which touches grid
                        // elements directly. Unlike the error branch, this path does not go
                        // through the dispatcher, so it relies on result messages being delivered
                        // on the UI thread.
                        ShowDataFromFile(file);
                    }
                }
                else if (Group.ToString() == "OrderManager_QueryRiskPosition_Error")
                {
                    if (MsgData != null)
                    {
                        // The text is upper-cased before "ERROR:" is removed, so any casing of the
                        // prefix is stripped. For example, "Error:-300x" becomes "-300X".
                        string response = MsgData.ToString().ToUpper().Replace("ERROR:", "");

                        // Only the cleaned code text is passed on. The dialog is built later on
                        // the dispatcher, so this call returns at once.
                        ShowQueryFaileMessageWindow(response);

                    }

                }
                else if (Group.ToString() == "OrderManager_OnAccountUpdate")
                {
                    // This runs on every account update, including updates that arrive before the
                    // control is first loaded, because this message is registered in the
                    // constructor.
                    OnAccountUpdate();
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // This expects "font|row", such as "16|32", and both parts must be integers. A
                    // missing part or a non-number throws and is logged, which leaves the earlier
                    // row height in place.
                    string[] temps = MsgData.ToString().Split('|');
                    // The font size is applied before the row height is parsed. A message such as
                    // "16|x" therefore changes the font and then throws at the next line.
                    this.myDataGrid.FontSize = Convert.ToInt32(temps[0]);
                    this.myDataGrid.RowHeight = Convert.ToInt32(temps[1]);

                    // Column widths are reset at ApplicationIdle so the auto-size measures with
                    // the new font and row height, after layout has caught up.
                    this.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        // The outer try has already finished when this queued callback runs. The
                        // callback needs its own try so that a failure here is logged.
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                // Setting width 0 and then Auto forces each column to re-measure.
                                // Assigning Auto to a column that is already Auto would not shrink
                                // it.
                                this.myDataGrid.Columns[i].Width = new DataGridLength(0);
                                this.myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            // UpdateLayout forces a layout pass right away, so the new Auto widths
                            // are measured before the callback ends.
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }), DispatcherPriority.ApplicationIdle, null);

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps an error code prefix to a dialog text key. The message is prefixed with the
        /// account, using the broker name when it is known.
        /// </summary>
        private void ShowQueryFaileMessageWindow(string msg_type)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);
            // This runs through the dispatcher because error messages may arrive off the UI
            // thread, and the dialog and overlay must be touched on the UI thread.
            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                // ThreadStart is used here only as a parameterless delegate type. No new thread is
                // started, and the body runs on the dispatcher's thread with its own try because
                // the caller has already returned.
                try
                {
                    // A value of -1 means no known prefix matched. Only positive keys open a
                    // dialog.
                    int content_key = -1;
                    // Prefixes are matched in this order. Text that matches none of them shows no
                    // dialog, but the loading overlay is still hidden.
                    if (msg_type.StartsWith("-300"))
                    {
                        content_key = 14;
                    }
                    else if (msg_type.StartsWith("-400"))
                    {
                        content_key = 15;
                    }
                    else if (msg_type.StartsWith("0"))
                    {
                        content_key = 16;
                    }
                    else if (msg_type.StartsWith("-500"))
                    {
                        content_key = 17;
                    }
                    if (content_key > 0)
                    {
                        // The first argument is the content key chosen above. The dialog's text is
                        // read back from text1 below and extended with the account.
                        DialogWindow w = new DialogWindow(content_key, true, "", "");
                        // Setting the owner keeps the modal dialog above the main window instead
                        // of letting it stand on its own.
                        w.Owner = Application.Current.MainWindow;
                        // Without a selected account, the dialog shows its own text unchanged.
                        if (this.m_broker_acc != "")
                        {
                            string br = "";
                            string br_acc = "";
                            // An account key of the form "brokerId-account" is shown as
                            // "brokerName-account" when the id is known, otherwise as it stands. A
                            // '-' at position 0 does not count as a separator.
                            if (this.m_broker_acc.IndexOf('-') > 0)
                            {
                                // For a key "7-ABC" this gives br "7" and br_acc "ABC". If
                                // dict_broker_id_name maps "7" to "X", the text becomes "X-ABC "
                                // followed by the dialog's own text. Only the first '-' splits, so
                                // "7-A-B" gives "A-B" as the account part.
                                int div = this.m_broker_acc.IndexOf('-');
                                br = this.m_broker_acc.Substring(0, div);
                                br_acc = this.m_broker_acc.Substring(div + 1);
                                if (Common.dict_broker_id_name.ContainsKey(br))
                                {
                                    br = Common.dict_broker_id_name[br];
                                    w.text1.Text = br + "-" + br_acc + " " + w.text1.Text;
                                }
                                else
                                {
                                    w.text1.Text = this.m_broker_acc + " " + w.text1.Text;
                                }
                            }
                            else
                            {
                                w.text1.Text = this.m_broker_acc + " " + w.text1.Text;
                            }

                        }
                        // ShowDialog blocks until the user closes the dialog, so the overlay is
                        // hidden only after that.
                        w.ShowDialog();
                    }
                    this.border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }), DispatcherPriority.Normal, null);
        }



        /// <summary>
        /// Builds the grid's right-click menu with a single column-setting entry. If loading the
        /// icon fails, the menu is returned without that entry.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            // The menu is created outside the try, so a menu object is returned even when building
            // the entry fails. In that case it is empty.
            ContextMenu rightMenu = new ContextMenu();
            try
            {
                MenuItem subitem_setting = new MenuItem();
                subitem_setting.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                // The Tag value 2 is the menu type that subitem_Click checks for, so the two must
                // stay in step.
                subitem_setting.Tag = 2;
                // The item's font size is fixed at 14. It does not follow the grid's configured
                // font size or later size messages.
                subitem_setting.FontSize = 14;
                subitem_setting.Click += subitem_Click;
                Image img_monitor = new Image();
                // The icon path is built from Prop.AppDictionariesAPath, while the loading GIF
                // uses AppDictionariesRPath. A failure in this lookup happens before Items.Add, so
                // the entry is not added.
                img_monitor.Source = Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png);
                img_monitor.Height = 16;
                img_monitor.Width = 16;
                subitem_setting.Icon = img_monitor;
                rightMenu.Items.Add(subitem_setting);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return rightMenu;
        }

        void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem subitem = sender as MenuItem;
                // The Tag was stored as the integer 2, so ToString and int.Parse give back 2. A
                // Tag that is not a number would throw here and be logged.
                int menutype = int.Parse(subitem.Tag.ToString());

                if (menutype == 2)
                {
                    // The click position is converted to screen coordinates. ShowSettingWindow
                    // receives it, but the window is centred on its owner instead.
                    Point pp = Mouse.GetPosition(subitem);
                    Point p = subitem.PointToScreen(pp);
                    ShowSettingWindow(p);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow w = new ColumnSettingWindow(this);
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog blocks until the settings window is closed, and the grid is not
                // usable in the meantime.
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
