/*
 * A WPF user control that shows trade account groups as TradeAccountGroupItem children of a stack
 * panel and switches between a browse mode and a delete mode. A new group gets the first unused
 * numbered name for its account type, is appended to the panel and is registered through
 * MainContent.TradeAccountAPI.AddGroupAccount. Import copies a chosen INI file over the settings
 * file, replaces panel items whose group names match, and registers each complete section's
 * accounts. Export passes every section of the settings file to Util.WriteString with a null key
 * and value, calls Export on each item, then copies the settings file to a path the user picks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using I4Framework;
using TCoreAPI;
using System.IO;

namespace APPManager.SystemManager
{
    public partial class TradeAccountGroup : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance, because each constructor call overwrites
        /// it, so outside code reaches whichever control was built last.
        /// </summary>
        public static TradeAccountGroup self;

        /// <summary>
        /// Settings file under the application root. Import overwrites it whole, and export
        /// rewrites its sections before copying it out.
        /// </summary>
        string file = Prop.AppGlobalRootPath + "TradeAccountGroupSetting.ini";
        public TradeAccountGroup()
        {
            InitializeComponent();
            self = this;

            // In these layout variants the group box is collapsed, and the scroll viewer's margin
            // is zeroed so it fills the space that is freed.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);

            }



            btn_add.Click += new RoutedEventHandler(btn_add_Click);
            btn_delete.Click += new RoutedEventHandler(btn_delete_Click);
            btn_done.Click += new RoutedEventHandler(btn_done_Click);

            this.Loaded += TradeAccountGroup_Loaded;

            btn_add_s.Content = Func.GetResource("SM.k130.S", "新增证券群组").ToString();
            btn_add_f.Content = Func.GetResource("SM.k130.F", "新增期货群组").ToString();
            btn_add_o.Content = Func.GetResource("SM.k130.O", "新增期权群组").ToString();

            // The securities group button is hidden for the Common.IsTW and Common.IsTC4 builds,
            // leaving only the futures and options buttons.
            if (Common.IsTW || Common.IsTC4)
            {
                btn_add_s.Visibility = Visibility.Collapsed;
            }
        }

       

        private void TradeAccountGroup_Loaded(object sender, RoutedEventArgs e)
        {
            // Every load returns the control to browse mode, so a delete mode left active from an
            // earlier showing is reset.
            btn_done_Click(null, null);

            btn_import.Content = Func.GetResource("SM.Import", "汇入").ToString();
            btn_export.Content = Func.GetResource("SM.Export", "汇出").ToString();
        }

        /// <summary>
        /// Browse mode: add and delete are shown and done is hidden; each item gets a hand cursor,
        /// its highlight and its arrow, and its delete icon is hidden. The foreach casts every
        /// child, so a child of another type throws, and the catch logs it.
        /// </summary>
        private void btn_done_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                btn_add.Visibility = Visibility.Visible;
                btn_delete.Visibility = Visibility.Visible;
                btn_done.Visibility = Visibility.Collapsed;

                foreach (TradeAccountGroupItem item in stackPanel.Children)
                {
                    item.grid.Cursor = Cursors.Hand;
                    item.border_highlight.Visibility = Visibility.Visible;
                    item.image_delete.Visibility = Visibility.Collapsed;
                    item.image_arrow.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Delete mode is the reverse of browse mode, except that only items with userAdd == 1 show
        /// a delete icon. Other items cannot be removed through this view.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                btn_add.Visibility = Visibility.Collapsed;
                btn_delete.Visibility = Visibility.Collapsed;
                btn_done.Visibility = Visibility.Visible;

                foreach (TradeAccountGroupItem item in stackPanel.Children)
                {
                    item.grid.Cursor = Cursors.Arrow;
                    item.border_highlight.Visibility = Visibility.Collapsed;
                    if(item.userAdd == 1)
                        item.image_delete.Visibility = Visibility.Visible;
                    item.image_arrow.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Toggles the popup, so a second click on add closes it again.
                PART_Popup_Add.IsOpen = !PART_Popup_Add.IsOpen;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAccountAPI_OnCommandMsg(int MsgType, int MsgCode, string Msg)
        {

        }


        /// <summary>
        /// Removes the item from the panel only; nothing here calls TradeAccountAPI. When the last
        /// item goes, the control drops back to browse mode, since nothing is left to delete.
        /// </summary>
        public void DeleteGroupItem(TradeAccountGroupItem item)
        {
            try
            {
                stackPanel.Children.Remove(item);
                if(stackPanel.Children.Count == 0)
                {
                    btn_done_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.NONE, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_add_sfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's Tag carries the account type, "S", "F" or "O". Any other
                // tag leaves the name prefix without a type part, and a null sender throws into
                // the outer catch.
                string account_type = (sender as Button).Tag.ToString();

                // The modal dialog runs before the group is created; its return value is not
                // consulted, so the group is created once it closes.
                DialogWindow dg = new DialogWindow(39, true, "", "", true);
                try
                {
                    if (Application.Current.MainWindow.IsLoaded)
                    {
                        dg.Owner = Application.Current.MainWindow;
                    }
                    // When the postfix is "4" and the all-settings window is loaded, that window
                    // replaces the main window as owner.
                    if (MainContent.MainWindowPostfix == "4" && MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                    {
                        dg.Owner = MainContent.allSettingWin;
                    }
                }
                catch (Exception)
                {
                    // If setting the owner throws, the dialog stands alone: it is centred on
                    // screen, has its own taskbar entry and gets the login window title plus the
                    // culture postfix.
                    dg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dg.ShowInTaskbar = true;
                    dg.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }
                dg.ShowDialog();

                // Calls MainContent.GrayWindow(false) once the dialog has closed.
                MainContent.GrayWindow(false);

                // Numbering starts at 1, and the prefix is the localized type name plus "-" and
                // the group word.
                int count = 1;
                string group_pre = Func.GetResource("SM.k132", "Group").ToString();
                switch (account_type)
                {
                    case "S":
                        group_pre = Func.GetResource("SM.k118.S", "证券").ToString() + "-" + group_pre;
                        break;
                    case "F":
                        group_pre = Func.GetResource("SM.k118.F", "期货").ToString() + "-" + group_pre;
                        break;
                    case "O":
                        group_pre = Func.GetResource("SM.k118.O", "期权").ToString() + "-" + group_pre;
                        break;
                }
                bool used = false;
                // Finds the lowest free number by rescanning from the start after each bump,
                // because names may sit in any order. With items "X-Group2" and "X-Group1": count
                // 1 matches, so it becomes 2 and the scan restarts; 2 matches, so it becomes 3;
                // the next scan finds nothing and the name is "X-Group3". The match is against
                // each item's text1.Text, not its groupName.
                do
                {
                    used = false;
                    foreach (object item in stackPanel.Children)
                    {
                        if (((TradeAccountGroupItem)item).text1.Text == group_pre + count.ToString())
                        {
                            count++;
                            used = true;
                            break;
                        }
                    }
                } while (used == true);


                TradeAccountGroupItem trade_group = new TradeAccountGroupItem();
                trade_group.m_account_type = account_type;
                group_pre += count.ToString();
                trade_group.groupName = group_pre;
                // userAdd is set to 1 just before the test, so the insert-at-top branch is not
                // taken here and the new group is always appended.
                trade_group.userAdd = 1;
                if (trade_group.userAdd == 0)
                    stackPanel.Children.Insert(0, trade_group);
                else
                    stackPanel.Children.Add(trade_group);

                // A new group is registered with no accounts: only its type and the "#@#"
                // separator, for example "F#@#".
                string account_list = "";
                if (trade_group.userAdd == 1 && !string.IsNullOrEmpty(trade_group.m_account_type))
                {
                    account_list = trade_group.m_account_type + "#@#";
                }

                MainContent.TradeAccountAPI.AddGroupAccount(trade_group.groupName, account_list);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void btn_import_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string PathAndfile = SelectFile();
                if (string.IsNullOrEmpty(PathAndfile))
                {
                    return;
                }

                // The chosen file is first copied into the application root, and that copy is what
                // gets read.
                string temp_path = Prop.AppGlobalRootPath + "TradeAccountGroupSetting_temp.ini";
                File.Copy(PathAndfile, temp_path, true);
                PathAndfile = temp_path;

                // If no sections are read, the settings file is left as it was and only the
                // temporary copy is deleted.
                string[] sections = Util.ReadSections(PathAndfile);
                if (sections != null)
                {
                    // The settings file is replaced by the import before any section is processed,
                    // so the reads below come from the imported content.
                    File.Copy(PathAndfile, file, true);
                    foreach (var sec in sections)
                    {
                        string group_name = Util.ReadString(sec, "GroupName", "", file, "utf-8", 1024);
                        string GrpAcctOrdType = Util.ReadString(sec, "GrpAcctOrdType", "", file, "utf-8", 1024);
                        string IsOrderByMargin = Util.ReadString(sec, "IsOrderByMargin", "", file, "utf-8", 1024);
                        string GroupAccountType = Util.ReadString(sec, "GroupAccountType", "", file, "utf-8", 1024);
                        string Account = Util.ReadString(sec, "Account", "", file, "utf-8", 1024);
                        // A section is skipped unless all five keys have values.
                        if (!string.IsNullOrEmpty(group_name)
                            && !string.IsNullOrEmpty(GrpAcctOrdType)
                            && !string.IsNullOrEmpty(IsOrderByMargin)
                            && !string.IsNullOrEmpty(GroupAccountType)
                            && !string.IsNullOrEmpty(Account))
                        {
                            // ToList takes a snapshot so items can be removed while iterating.
                            // Every existing group with the same name is removed from both the
                            // panel and the API before the imported group is added.
                            foreach (TradeAccountGroupItem item in stackPanel.Children.Cast<TradeAccountGroupItem>().ToList())
                            {
                                if (item.groupName == group_name)
                                {
                                    stackPanel.Children.Remove(item);
                                    MainContent.TradeAccountAPI.RemoveGroupAccount(group_name);
                                }
                            }

                            TradeAccountGroupItem trade_group = new TradeAccountGroupItem();
                            trade_group.groupName = group_name;
                            trade_group.userAdd = 1;
                            trade_group.m_account_type = GroupAccountType;
                            stackPanel.Children.Add(trade_group);

                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[btn_import_Click] groupName=" + group_name
                                              + " : UserAdd=" + 1 + " GrpAcctOrdType=" + GrpAcctOrdType + " IsOrderByMargin=" + IsOrderByMargin);

                            // Account holds '|'-separated entries, each with eight comma-separated
                            // fields. An entry with fewer than eight fields throws, and the catch
                            // ends the whole import at that point.
                            var account_list = Account.Split('|').ToList();
                            string account_info = "";
                            if (trade_group.userAdd == 1 && !string.IsNullOrEmpty(trade_group.m_account_type))
                            {
                                account_info = string.Format("{0}{1}", trade_group.m_account_type, "#@#");
                            }
                            foreach (var account in account_list)
                            {
                                if (!string.IsNullOrEmpty(account))
                                {
                                    // Entries are joined with '|'. Because account_info already
                                    // starts with the type and "#@#" when a type is set, the first
                                    // entry is also preceded by '|'.
                                    if (account_info.Length > 0)
                                    {
                                        account_info += "|";
                                    }

                                    string[] data = account.Split(',');
                                    string account_login = data[0];
                                    string BrokerId = data[1];
                                    string AccountType = data[2];
                                    string AccountShow = data[3];
                                    string nickname = data[4];
                                    string ip = data[5];
                                    string Pipe = data[6];
                                    string email = data[7];

                                    // An entry is kept only when its account type contains the
                                    // group's type, or when the group has no type; all other
                                    // entries are dropped.
                                    if (string.IsNullOrEmpty(trade_group.m_account_type) || (AccountType.Contains(trade_group.m_account_type)))
                                    {
                                        if (Pipe == "" && TradeAccount.dict_account_inventorID.ContainsKey(account_login))
                                        {
                                            Pipe = TradeAccount.dict_account_inventorID[account_login];
                                        }
                                        string AccountShowIn = "";
                                        if (trade_group.m_account_type == "S")
                                        {
                                            AccountShowIn = data[4];
                                        }
                                        else
                                        {
                                            AccountShowIn = data[4];
                                        }
                                        // Each kept entry becomes ip:login:type:display:broker.
                                        // For example, entry "A1,B1,F,Show,Nick,H,,m" in a group
                                        // of type F with GrpAcctOrdType "3" yields
                                        // "F#@#|H:A1:F:Nick:B1:3:0:F". The display part is the
                                        // fifth field, not the fourth.
                                        account_info += string.Format("{0}:{1}:{2}:{3}:{4}", ip, account_login, AccountType, AccountShowIn, BrokerId);
                                        // Order type "24" appends the IsOrderByMargin value; every
                                        // other type appends a literal 0 and the group's type
                                        // instead.
                                        if (GrpAcctOrdType == "24")
                                        {
                                            account_info += string.Format(":{0}:{1}", GrpAcctOrdType, IsOrderByMargin);
                                        }
                                        else
                                        {
                                            account_info += string.Format(":{0}:0:{1}", GrpAcctOrdType, trade_group.m_account_type);
                                        }

                                    }
                                }
                            }



                            // Each imported section is registered once, after its panel item has
                            // been added.
                            MainContent.TradeAccountAPI.AddGroupAccount(trade_group.groupName, account_info);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[btn_import_Click] TradeAccountAPI.AddGroupAccount GroupName=" + group_name + " AccountList=" + account_info);
                        }
                    }

                }
                // Deletes the temporary copy, whether or not any sections were read.
                File.Delete(PathAndfile);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void btn_export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(file))
                {
                    string[] sections = Util.ReadSections(file);
                    if (sections != null)
                    {
                        foreach (var sec in sections)
                        {
                            // Each existing section, and the same name with a trailing dot, is
                            // passed with a null key and value, the usual INI convention for
                            // removing a section. This happens before the items export.
                            Util.WriteString(sec, null, null, file, "utf-8");

                            string sec2 = sec;
                            if (!sec2.EndsWith("."))
                            {
                                sec2 += ".";
                            }

                            Util.WriteString(sec2, null, null, file, "utf-8");
                        }
                    }
                }

                // Every item in the panel has Export called, in panel order.
                foreach (TradeAccountGroupItem item in stackPanel.Children)
                {
                    item.Export();
                }



                // The save dialog appears only if the settings file exists after the items have
                // exported. The default name is a localized label followed by
                // "_yyyyMMdd_HHmmss.ini".
                if (File.Exists(file))
                {
                    System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                    saveFileDialog.Filter = "All files (*.*)|*.*";
                    saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    saveFileDialog.FileName = Func.GetResource("APPM.k3202.02", "群组帐号").ToString() + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".ini";
                    saveFileDialog.Title = Func.GetResource("SM.Export", "汇出").ToString();
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && saveFileDialog.FileName != "")
                    {
                        string saveName2 = saveFileDialog.FileName;
                        System.IO.File.Copy(file, saveName2, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }

        }

        /// <summary>
        /// Returns null when the user cancels and "" when the dialog throws. The caller treats both
        /// as no selection through IsNullOrEmpty.
        /// </summary>
        string SelectFile()
        {
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                openFileDialog.Filter = "All files (*.*)|*.*";
                openFileDialog.Title = Func.GetResource("APPM.k708", "Choose file...").ToString();
                String result = openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? openFileDialog.FileName : null;
                return result;

            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
