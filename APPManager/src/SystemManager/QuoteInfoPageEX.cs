/*
 * Shows the quote services of one broker group, named by the `group` field, in a data grid, and
 * lets the user connect a service, open the greeks settings and start or stop the greeks engine.
 * UpdateAccountInfo rebuilds the rows from the static dictionaries on QuoteAccountEX. Each row's
 * status and memo code come from a list item already connected, from any connected quote ID of the
 * same broker group and group, or from the quote ID last chosen on this page. The connect button
 * and the default checkbox either open a login dialog or call LoginEX directly, and the direct
 * path records the quote ID in dict_last_quoteID, which later rebuilds read. On load the columns
 * are set for the group, and then the rows and the engine buttons are filled, so `group` has to be
 * set before the page loads.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using static I4Framework.Define;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Drawing.Imaging;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteInfoPageEX.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteInfoPageEX : UserControl
    {
        /// <summary>
        /// Last constructed instance. Each new page overwrites it.
        /// </summary>
        public static QuoteInfoPageEX self = null;

        /// <summary>
        /// Static, so the status read by any instance is seen by all of them. In this code only
        /// GetGreeksStatus writes it.
        /// </summary>
        public static int GreekEngineStatus = 0;

        public string greeksID = "";

        /// <summary>
        /// Maps a broker group name to the quote ID the user last chose to connect. It is static,
        /// so it is shared across page instances and used when no quote ID of that group reports
        /// connected.
        /// </summary>
        public static Dictionary<string, string> dict_last_quoteID = new Dictionary<string, string>();

        /// <summary>
        /// Key into QuoteAccountEX.dict_quoteHeader and the value compared with "Greeks" on load to
        /// choose the columns. If it is null, the ContainsKey call in UpdateAccountInfo throws, the
        /// exception is logged and the table stays cleared.
        /// </summary>
        public string group;

        /// <summary>
        /// Bound once as the grid's ItemsSource, so Clear and Add in UpdateAccountInfo refresh the
        /// grid without rebinding. Both connect handlers walk it to clear the other rows' default
        /// flag.
        /// </summary>
        public ObservableCollection<quoteTableItem> tableItems = new ObservableCollection<quoteTableItem>();

        public QuoteInfoPageEX()
        {
            InitializeComponent();
            self = this;

            // The collection is bound here rather than replaced later; a rebuild has to reuse this
            // same instance or the grid stops updating.
            dataGrid_account.ItemsSource = tableItems;

            // The alternate layouts hide the group box, show the title row with its back image,
            // and let row 0 size to its content instead of staying at height 0.
            if ((MainContent.NewAppManager == "1")|| (MainContent.NewAppManager == "2") || (MainContent.MainWindowPostfix == "4"))
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);

                text_title.Visibility = Visibility.Visible;
                image_back.Visibility = Visibility.Visible;
                btn_back.Margin = new Thickness(0, 12, 20, -10);
                grid.RowDefinitions[0].Height = new GridLength(1.0, GridUnitType.Auto);
            }
            // In this layout the table row takes the remaining space and the last row shrinks to
            // its content.
            if (MainContent.MainWindowPostfix == "4")
            {
                grid.RowDefinitions[3].Height = new GridLength(1.0, GridUnitType.Star);
                grid.RowDefinitions[4].Height = new GridLength(1.0, GridUnitType.Auto);
            }

            // The back image and the back button both lead to GoPreviousPage, the same as the
            // stack panel handler further down.
            image_back.MouseLeftButtonUp += new MouseButtonEventHandler(image_back_MouseLeftButtonUp);

            btn_back.Click += new RoutedEventHandler(btn_back_Click);
            btn_enableGreeks.Click += new RoutedEventHandler(btn_enableGreeks_Click);
            btn_disableGreeks.Click += new RoutedEventHandler(btn_disableGreeks_Click);
            btn_settingGreeks.Click += new RoutedEventHandler(btn_settingGreeks_Click);

            if (MainContent.AppExtendedResources == "Dark")
            {
                // The dark theme swaps in a white back arrow.
                image_back.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/previous_page_white.png", ImageFormat.Png, true);
            }
        }

        private void btn_settingGreeks_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A closed WPF window cannot be shown again, so a window that is no longer loaded
                // is replaced with a new one, and a loaded one is reused.
                if (MainContent.greeksSettingWin == null || !MainContent.greeksSettingWin.IsLoaded)
                {
                    // Created with an empty greeks ID here, unlike btn_setting_Click, which passes
                    // the ID registered for the row's broker group.
                    MainContent.greeksSettingWin = new GreeksSettingWindow2("");
                }
                // In the postfix "4" layout the dialog is owned by the quote window when it
                // exists. Otherwise, and in every other layout, the main window owns it. The login
                // dialogs and the row setting button choose the owner the same way.
                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.quoteWin != null)
                    {
                        MainContent.greeksSettingWin.Owner = MainContent.quoteWin;
                    }
                    else
                    {
                        MainContent.greeksSettingWin.Owner = Application.Current.MainWindow;
                    }
                }
                else
                {
                    MainContent.greeksSettingWin.Owner = Application.Current.MainWindow;
                }
                // ShowDialog blocks here until the settings window closes.
                MainContent.greeksSettingWin.ShowDialog();
            }
            catch (Exception ex)
            {
                // Every catch in this class logs the message and the stack trace through the
                // direct-write log status and then returns without rethrowing.
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }

        private void btn_enableGreeks_Click(object sender, RoutedEventArgs e)
        {
            // After the request the status is read back from the engine, so the buttons show what
            // the engine reports rather than what was asked.
            QuoteAccountEX.self.StartGreekEngine();
            GetGreeksStatus();
        }

        private void btn_disableGreeks_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are refreshed the same way after a stop. If the engine still reports 1,
            // the disable button stays visible.
            QuoteAccountEX.self.StopGreekEngine();
            GetGreeksStatus();
        }

        private void image_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the back image has the same effect as clicking the back button.
            GoPreviousPage();
        }

        private void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }

        /// <summary>
        /// Picks the container holding the page for the current layout and puts the shared page
        /// back into it. The second branch's postfix check can never match, because the first
        /// branch already handles postfix "4".
        /// </summary>
        private void GoPreviousPage()
        {
            try
            {
                if (MainContent.MainWindowPostfix == "4")
                {
                    // The postfix "4" layout hosts the page inside the quote window's border. A
                    // null quoteWin throws here, and the exception is logged.
                    MainContent.quoteWin.border.Child = MainContent.page4;
                }
                else if ((MainContent.NewAppManager == "1") || (MainContent.NewAppManager == "2") || (MainContent.MainWindowPostfix == "4"))
                {
                    // In new app manager modes "1" and "2" the page sits in the system setting
                    // page's content area.
                    SystemSettingPage.self.Context.Content = MainContent.page4;
                }
                else
                {
                    // All other layouts put the shared page back into the main content area.
                    MainContent.self.Context.Content = MainContent.page4;
                }
            }
            catch (Exception ex)
            {
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            GoPreviousPage();
        }

        /// <summary>
        /// Column order follows the XAML: 1 Enable, 2 Service name, 3 Status, 4 Connect, 5 Setting.
        /// The Greeks group shows only Setting, and other groups show Status and Connect.
        /// Reordering the XAML columns breaks these indexes.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // In these layouts the page's own back button is hidden and the main window's back
                // button is enabled in its place.
                if ((MainContent.NewAppManager == "2") || (MainContent.MainWindowPostfix == "4"))
                {
                    btn_back.Visibility = Visibility.Collapsed;
                    MainContent.self.EnableBackButton(true);
                }

                // The column setup has to come before UpdateAccountInfo so the rows appear with
                // the right header and visible columns.
                if (group == "Greeks")
                {
                    dataGrid_account.Columns[1].Visibility = Visibility.Collapsed;
                    dataGrid_account.Columns[2].Header = (Func.GetResource("APPM.k2418", "Greeks Computing Service")).ToString();
                    dataGrid_account.Columns[3].Visibility = Visibility.Collapsed;
                    dataGrid_account.Columns[4].Visibility = Visibility.Collapsed;
                    dataGrid_account.Columns[5].Visibility = Visibility.Visible;
                }
                else
                {
                    dataGrid_account.Columns[1].Visibility = Visibility.Collapsed;
                    dataGrid_account.Columns[2].Header = (Func.GetResource("APPM.k2404", "Quote Service")).ToString();
                    dataGrid_account.Columns[3].Visibility = Visibility.Visible;
                    dataGrid_account.Columns[4].Visibility = Visibility.Visible;
                    dataGrid_account.Columns[5].Visibility = Visibility.Collapsed;
                }

                // Rows first, then the engine status. An exception in either is caught inside that
                // method, so one failing does not stop the other.
                UpdateAccountInfo();

                GetGreeksStatus();
            }
            catch (Exception ex)
            {
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }

        /// <summary>
        /// Only statuses 0 (off) and 1 (on) change the buttons. Any other value leaves both buttons
        /// as they were.
        /// </summary>
        private void GetGreeksStatus()
        {
            try
            {
                // Read fresh from QuoteAdvAPI on every call instead of trusting the cached static
                // value.
                GreekEngineStatus = MainContent.QuoteAdvAPI.GreekEngineStatus();
                Func.SystemLogger(LogStatus.INFO, this, "QuoteAdvAPI.GreekEngineStatus = " + GreekEngineStatus.ToString());

                if (GreekEngineStatus == 0)
                {
                    btn_enableGreeks.Visibility = Visibility.Visible;
                    btn_disableGreeks.Visibility = Visibility.Collapsed;
                }
                else if (GreekEngineStatus == 1)
                {
                    btn_enableGreeks.Visibility = Visibility.Collapsed;
                    btn_disableGreeks.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }

        /// <summary>
        /// Rebuilds the table from scratch with one row per group item in the current group. If the
        /// group is unknown the table stays empty.
        /// </summary>
        public void UpdateAccountInfo()
        {
            try
            {
                // Localized prefix plus the group name, for example "報價帳號資訊 > Greeks" when the
                // resource falls back to its default text.
                groupBox.Header = (Func.GetResource("SM.k002", "報價帳號資訊")).ToString() + " > " + group;

                // The title text copies the header for the layouts where the group box is
                // collapsed.
                text_title.Text = groupBox.Header.ToString();

                // Cleared before the loop, so an exception partway through leaves only the rows
                // added before it.
                tableItems.Clear();

                if (QuoteAccountEX.dict_quoteHeader.ContainsKey(group))
                {
                    foreach (QuoteListGroupItemEX groupitem in QuoteAccountEX.dict_quoteHeader[group].dict_quoteListGroupItem.Values)
                    {
                        // Per-row defaults. A group item with no broker names gives a row with
                        // zeros, an empty greeks ID and no password needed.
                        int isDefault = 0;
                        int isBackup = 0;
                        int status = 0;
                        int memoCode = 0;
                        string greeksID = "";
                        int needpassword = 0;

                        // The fields take the values of the last broker name visited. The loop
                        // stops early at the first entry whose own status is 1, so that entry's
                        // values win.
                        foreach (string brokerGroupName in groupitem.list_brokerGroupName.ToList())
                        {
                            // A name in the list with no entry in the dictionary throws
                            // KeyNotFoundException, which ends the whole rebuild at that row.
                            QuoteListItemEX quoteListItem = groupitem.dict_brokerGroupName_quoteListItem[brokerGroupName];
                            isDefault = quoteListItem.isDefault;
                            isBackup = quoteListItem.isBackup;
                            status = quoteListItem.status;

                            memoCode = quoteListItem.memoCode;
                            // A greeks ID registered for the group item's broker group overrides
                            // the one stored on the list item.
                            if (QuoteAccountEX.dict_brokerGroupName_greeksID.ContainsKey(groupitem.brokerGroupName))
                            {
                                greeksID = QuoteAccountEX.dict_brokerGroupName_greeksID[groupitem.brokerGroupName];
                            }
                            else
                            {
                                greeksID = quoteListItem.greeksID;
                            }
                            needpassword = quoteListItem.needpassword;

                            //狀態為已連線，可能備援的其他quoteid也連線，但isDefault只會設一筆，難以辨別哪個才是當初真正連線的quoteid
                            //需要在此顯示正確的狀態與違規代碼，因此找到是否已有quoteid連線成功，若有就以此關係代表當初連線的quoteid
                            if (status == 1)
                            {
                                // Example: names A then B, where A has status 0 and no connected
                                // sibling, and B has status 1. A's values are set first and then
                                // overwritten by B's, and the break keeps B's values for the row.
                                break;
                            }

                            // Tracks whether the scan below found a connected sibling, which
                            // decides whether the last chosen quote ID is used.
                            bool isGetConnected = false;

                            // Any quote ID of the same broker group and group that is connected
                            // makes the row show as connected, with that ID's memo code.
                            foreach (QuoteListItemEX groupItem in QuoteAccountEX.dict_quoteID_quoteListItem.Values)
                            {
                                // A match needs both the same broker group name and the same
                                // group, so the same broker under another group does not count.
                                if (groupItem.brokerGroupName == quoteListItem.brokerGroupName && groupItem.group == quoteListItem.group)
                                {
                                    if (groupItem.status == 1)
                                    {
                                        status = groupItem.status;
                                        memoCode = groupItem.memoCode;
                                        isGetConnected = true;
                                        break;
                                    }
                                }
                            }

                            //如果未發現已連線的quoteid，依原本關係代表以最後一次使用者選擇的連線quoteid狀態顯示
                            if (!isGetConnected)
                            {
                                // Used only when this page recorded a choice for the broker group.
                                // If the recorded quote ID matches no entry, the row keeps the
                                // list item's own status and memo code.
                                if (dict_last_quoteID.ContainsKey(quoteListItem.brokerGroupName))
                                {
                                    string last_quoteID = dict_last_quoteID[quoteListItem.brokerGroupName];

                                    Func.SystemLogger(LogStatus.INFO, this, "[UpdateAccountInfo] last_quoteID=" + last_quoteID);

                                    foreach (QuoteListItemEX groupItem in QuoteAccountEX.dict_quoteID_quoteListItem.Values)
                                    {
                                        if (groupItem.brokerGroupName == quoteListItem.brokerGroupName && groupItem.group == quoteListItem.group && groupItem.quoteid == last_quoteID)
                                        {
                                            status = groupItem.status;
                                            memoCode = groupItem.memoCode;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // The row keeps the group item itself, which the connect handlers reach
                        // through the row's QuoteGroupItem.
                        quoteTableItem tableItem = new quoteTableItem(isBackup, isDefault, groupitem.brokerGroupName, "", status, "", memoCode, groupitem, greeksID, needpassword);

                        // Only OptionData rows carry a server address.
                        if (groupitem.group == "OptionData")
                        {
                            // For other groups the server address is not set here.
                            tableItem.ServerAddress = groupitem.ServerAddress;
                        }

                        tableItems.Add(tableItem);
                    }
                }
            }
            catch (Exception ex)
            {
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }

        private void DoLogInOut()
        {
        }

        /// <summary>
        /// Connecting either opens the login dialog, when a password is needed, or logs in directly
        /// with the first broker name's quote ID as default. After a direct login, every other
        /// row's default flag is cleared.
        /// </summary>
        private void btn_connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Tag should be the row's quoteTableItem. Any other object makes item null,
                // and the next access throws and is logged.
                Button btn = sender as Button;
                if (btn != null && btn.Tag != null)
                {
                    quoteTableItem item = btn.Tag as quoteTableItem;

                    // Outside modes "0" and "1", rows already marked primary or backup cannot be
                    // connected again.
                    if (MainContent.QuoteConnectionMode != "0" && MainContent.QuoteConnectionMode != "1")
                    {
                        //主要或備援，無法連線
                        if (item.IsDefault == 1 || item.IsBackup == 1)
                        {
                            // Setting Handled on Click only stops the event from bubbling further,
                            // and no login is attempted.
                            e.Handled = true;
                            return;
                        }
                    }

                    // On the password path the login window does the work, and this method does
                    // not update dict_last_quoteID or any default flag.
                    if (item.NeedPassword == 1)
                    {
                        QuoteLoginWindowEX login = new QuoteLoginWindowEX(item.QuoteGroupItem);

                        if (MainContent.MainWindowPostfix == "4")
                        {
                            if (MainContent.quoteWin != null)
                            {
                                login.Owner = MainContent.quoteWin;
                            }
                            else
                            {
                                login.Owner = Application.Current.MainWindow;
                            }
                        }
                        else
                        {
                            login.Owner = Application.Current.MainWindow;
                        }
                        login.ShowDialog();
                    }
                    else
                    {
                        // Default flag 1 passed to LoginEX marks this connection as the default.
                        int isDefault = 1;
                        QuoteListGroupItemEX quoteListGroupItem = item.QuoteGroupItem;
                        // Assumes the group item has at least one broker name. An empty list
                        // throws, and the exception is logged.
                        string brokerGroupName = quoteListGroupItem.list_brokerGroupName[0];
                        QuoteListItemEX quoteListItem = quoteListGroupItem.dict_brokerGroupName_quoteListItem[brokerGroupName];

                        Func.SystemLogger(LogStatus.INFO, this, "[btn_connect_Click] QuoteAccountAPI.LoginEX QuoteID=" + quoteListItem.quoteid);
                        // Logs in with the quote ID of the first broker name only, even when the
                        // group item has several.
                        MainContent.QuoteAccountAPI.LoginEX(quoteListItem.quoteid, "", "", isDefault);
                        // Recorded so later rebuilds can show this quote ID's status when no
                        // sibling in the broker group reports connected. A repeat connect
                        // overwrites the earlier entry.
                        dict_last_quoteID[quoteListItem.brokerGroupName] = quoteListItem.quoteid;
                        Func.SystemLogger(LogStatus.INFO, this, "[btn_connect_Click] dict_last_quoteID add" + quoteListItem.brokerGroupName + "=" + quoteListItem.quoteid);

                        // Compared by reference. The clicked row's own IsDefault is left as it
                        // was.
                        foreach (quoteTableItem otherItem in tableItems)
                        {
                            if (otherItem != item)
                            {
                                otherItem.IsDefault = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }

        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the stack panel navigates back the same way as the back button.
            GoPreviousPage();
        }

        /// <summary>
        /// Any click, whether it checks or unchecks the box, starts the engine.
        /// </summary>
        private void checkbox_enable_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Calls QuoteAdvAPI directly, not through QuoteAccountEX as btn_enableGreeks_Click
                // does, and does not refresh the buttons afterwards.
                MainContent.QuoteAdvAPI.StartGreekEngine();
            }
            catch (Exception ex)
            {
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }

        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null && btn.Tag != null)
                {
                    // Unlike the connect button, this button's Tag is the group item itself. A Tag
                    // of any other type makes the cast null, and the next line throws and is
                    // logged.
                    QuoteListGroupItemEX quoteListGroupItem = btn.Tag as QuoteListGroupItemEX;

                    Func.SystemLogger(LogStatus.INFO, this, "[btn_setting_Click] brokerGroupName=" + quoteListGroupItem.brokerGroupName);
                    // Throws if the broker group has no registered greeks ID. The exception is
                    // logged.
                    string greeksID = QuoteAccountEX.dict_brokerGroupName_greeksID[quoteListGroupItem.brokerGroupName];

                    // An existing loaded settings window is reused, so the greeksID passed here
                    // applies only when a new window is created.
                    if (MainContent.greeksSettingWin == null || !MainContent.greeksSettingWin.IsLoaded)
                    {
                        MainContent.greeksSettingWin = new GreeksSettingWindow2(greeksID);
                    }
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        if (MainContent.quoteWin != null)
                        {
                            MainContent.greeksSettingWin.Owner = MainContent.quoteWin;
                        }
                        else
                        {
                            MainContent.greeksSettingWin.Owner = Application.Current.MainWindow;
                        }
                    }
                    else
                    {
                        MainContent.greeksSettingWin.Owner = Application.Current.MainWindow;
                    }
                    MainContent.greeksSettingWin.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }

        private void checkbox_default_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Handled in the preview phase so the checkbox's own toggle can be suppressed. Setting
        /// Handled keeps it unchanged when the click is refused or a login dialog is shown.
        /// </summary>
        private void checkbox_default_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CheckBox checkbox = sender as CheckBox;
                // A sender that is not a CheckBox, or a Tag that is not a row, makes the first
                // member access below throw, and the exception is logged.
                quoteTableItem item = checkbox.Tag as quoteTableItem;

                if (MainContent.QuoteConnectionMode != "0" && MainContent.QuoteConnectionMode != "1")
                {
                    //主要或備援，無法連線
                    if (item.IsDefault == 1 || item.IsBackup == 1)
                    {
                        // Handled here stops the checkbox from toggling, so it keeps its current
                        // state.
                        e.Handled = true;
                        return;
                    }
                }

                if (item.NeedPassword == 1)
                {
                    QuoteLoginWindowEX login = new QuoteLoginWindowEX(item.QuoteGroupItem);

                    if (MainContent.MainWindowPostfix == "4")
                    {
                        if (MainContent.quoteWin != null)
                        {
                            login.Owner = MainContent.quoteWin;
                        }
                        else
                        {
                            login.Owner = Application.Current.MainWindow;
                        }
                    }
                    else
                    {
                        login.Owner = Application.Current.MainWindow;
                    }
                    login.ShowDialog();

                    // The checkbox is not toggled on this path, and its state is left to the rows
                    // rebuilt after the login window does its work.
                    e.Handled = true;
                }
                else
                {
                    // Checked directly because the row's default trigger only reflects IsDefault,
                    // which this handler does not set to 1 for the clicked row.
                    checkbox.IsChecked = true;

                    int isDefault = 1;
                    QuoteListGroupItemEX quoteListGroupItem = item.QuoteGroupItem;
                    // As in btn_connect_Click, only the first broker name's quote ID is used, and
                    // an empty list throws.
                    string brokerGroupName = quoteListGroupItem.list_brokerGroupName[0];
                    QuoteListItemEX quoteListItem = quoteListGroupItem.dict_brokerGroupName_quoteListItem[brokerGroupName];

                    Func.SystemLogger(LogStatus.INFO, this, "[checkbox_default_PreviewMouseLeftButtonDown] QuoteAccountAPI.LoginEX QuoteID=" + quoteListItem.quoteid);
                    // Same login call and same recording as the connect button, so both controls
                    // leave the same state behind.
                    MainContent.QuoteAccountAPI.LoginEX(quoteListItem.quoteid, "", "", isDefault);
                    dict_last_quoteID[quoteListItem.brokerGroupName] = quoteListItem.quoteid;
                    Func.SystemLogger(LogStatus.INFO, this, "[checkbox_default_PreviewMouseLeftButtonDown] dict_last_quoteID add" + quoteListItem.brokerGroupName + "=" + quoteListItem.quoteid);

                    foreach (quoteTableItem otherItem in tableItems)
                    {
                        // Clears the default flag on every row except the clicked one, keeping at
                        // most one row marked as default on this page.
                        if (otherItem != item)
                            otherItem.IsDefault = 0;
                    }

                    // Without Handled, the checkbox's own click would still run after IsChecked
                    // was set and could toggle it back off.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                List<string> logpara = new List<string>();
                logpara.Add(ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(LogStatus.直接寫Log, this, logpara.ToArray());
            }
        }
    }
}
