/*
 * A WPF row that stands for one trade account group. It shows the group name once loaded, opens
 * the shared modify page when its grid is clicked, and deletes the group after a confirmation
 * dialog. Deletion asks the service to remove the group, drops the name from four static tables in
 * TradeAccount, then asks TradeAccountGroup to remove the row. Export reads those same tables and
 * writes the group to an ini file under the app root. groupName and userAdd must be set before the
 * control loads or is clicked, because the handlers and Export all read them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using I4Framework;
using TCoreAPI;
using System.Linq;

namespace APPManager.SystemManager
{
    public partial class TradeAccountGroupItem : UserControl
    {
        /// <summary>
        /// Key into every TradeAccount table used here, and the text shown in the row; it stays
        /// empty until a caller assigns it.
        /// </summary>
        public string groupName = "";
        /// <summary>
        /// Export writes only when this is 1; a click also copies it into
        /// TradeAccountGroupModify.userAdd.
        /// </summary>
        public int userAdd = 0;
        public string m_account_type = "";

        /// <summary>
        /// Built once per instance from Prop.AppGlobalRootPath; every Export write targets this
        /// path.
        /// </summary>
        string file = Prop.AppGlobalRootPath + "TradeAccountGroupSetting.ini";
        public TradeAccountGroupItem()
        {
            InitializeComponent();
            image_delete.MouseLeftButtonUp += image_delete_MouseLeftButtonUp;
            grid.MouseLeftButtonDown += new MouseButtonEventHandler(Grid_MouseLeftButtonDown);
            this.Loaded += TradeAccountGroupItem_Loaded;
        }

        /// <summary>
        /// Removes the group from the service and the in-memory tables after confirmation.
        /// </summary>
        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {

                DialogWindow dg = new DialogWindow(33, true, "", "", true);
                // With window postfix "4" the dialog is owned by the all-settings window if that
                // is loaded; otherwise it is owned by the main window if that is loaded; if
                // neither holds, no owner is set.
                if(MainContent.MainWindowPostfix == "4") {
                    if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                    {
                        dg.Owner = MainContent.allSettingWin;
                    }
                }else if (Application.Current.MainWindow.IsLoaded)
                {
                    dg.Owner = Application.Current.MainWindow;
                }

                dg.ShowDialog();
                // A null result (closed without a choice) or false leaves the group and the tables
                // untouched.
                if (dg.DialogResult.HasValue)
                {
                    if (dg.DialogResult.GetValueOrDefault())
                    {
                        // The service call comes before any local change; if it throws, the catch
                        // logs it and the tables, the row, the overlay reset and e.Handled are all
                        // left as they were.
                        MainContent.TradeAccountAPI.RemoveGroupAccount(groupName);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "TradeAccountAPI.RemoveGroupAccount GroupName=" + groupName);

                        // The row is removed here whether or not the group is in hash_trade_group.
                        if (TradeAccount.hash_trade_group.ContainsKey(groupName))
                        {
                            TradeAccount.hash_trade_group.Remove(groupName);
                            TradeAccount.hash_GrpAcctOrdType.Remove(groupName);
                            TradeAccount.hash_IsOrderByMargin.Remove(groupName);
                            TradeAccount.hash_GroupAccountType.Remove(groupName);
                            TradeAccountGroup.self.DeleteGroupItem(this);
                        }
                        else
                        {
                            TradeAccountGroup.self.DeleteGroupItem(this);
                        }
                    }
                }

                // Runs for confirm and cancel alike, so the gray overlay is always cleared.
                MainContent.GrayWindow(false);
                // Marked handled so the click does not also reach the row's grid.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Name is shown on Loaded because groupName is set after construction.
        /// </summary>
        private void TradeAccountGroupItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                this.text1.Text = groupName;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the shared modify page for this group; ignored while delete mode is on.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
                    return;

                // One modify page is reused for all groups; its fields are overwritten on each
                // open.
                if (TradeAccountGroupModify.self == null)
                {
                    TradeAccountGroupModify.self = new TradeAccountGroupModify();
                }
                // Refreshed before the name and owner fields are overwritten, so the page shows
                // current accounts for the group being opened.
                TradeAccountGroupModify.self.UpdateAccountInfo();
                TradeAccountGroupModify.self.textBox_name.Text = this.groupName;
                TradeAccountGroupModify.userAdd = this.userAdd;
                TradeAccountGroupModify.self.groupItem = this;
                // Under postfix "4" the page goes into the all-settings window, or else into the
                // group window's border; if both are null, the page is prepared but not shown.
                // Otherwise NewAppManager "1" or "2" routes to SystemSettingPage, and any other
                // value routes to the main content area.
                if(MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.allSettingWin != null)
                    {
                        MainContent.allSettingWin.Context.Content = TradeAccountGroupModify.self;
                    }
                    else if (MainContent.tradeAccountGroupWin != null)
                    {
                        MainContent.tradeAccountGroupWin.border.Child = TradeAccountGroupModify.self;
                    }
                }
                else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                    SystemSettingPage.self.Context.Content = TradeAccountGroupModify.self;
                else
                    MainContent.self.Context.Content = TradeAccountGroupModify.self;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes this group under a section named groupName with a trailing '.', e.g. "Group1.".
        /// The four tables must all hold groupName, or the indexers throw.
        /// </summary>
        public void Export()
        {
            // Groups with any other userAdd value, or missing from hash_trade_group, write
            // nothing; exceptions are not caught here and reach the caller.
            if (userAdd == 1)
            {
                if (TradeAccount.hash_trade_group.ContainsKey(groupName))
                {
                    // The stored value must be a List<string> or the cast throws; for example
                    // ["A01","B02"] joins to "A01|B02", and an empty list gives an empty string.
                    List<string> account_list = (List<string>)TradeAccount.hash_trade_group[groupName];
                    string account = string.Join("|", account_list);
                    string gname = groupName;
                    // "Group1" becomes section "Group1." and "Group1." is left as is; the
                    // GroupName key still stores the unchanged name.
                    if (!gname.EndsWith(".")) gname += ".";
                    Util.WriteString(gname, "GroupName", groupName, file, "utf-8");
                    Util.WriteString(gname, "GrpAcctOrdType", TradeAccount.hash_GrpAcctOrdType[groupName].ToString(), file, "utf-8");
                    Util.WriteString(gname, "IsOrderByMargin", TradeAccount.hash_IsOrderByMargin[groupName].ToString(), file, "utf-8");
                    Util.WriteString(gname, "GroupAccountType", TradeAccount.hash_GroupAccountType[groupName].ToString(), file, "utf-8");
                    Util.WriteString(gname, "Account", account, file, "utf-8");

                }
            }
        }
    }
}
