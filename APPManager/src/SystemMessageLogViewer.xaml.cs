/*
 * Shows the lines of a system message log file as a newest-first list of message items, filtered
 * by message type and loaded ten matching entries at a time. ReadMessageLog reads the whole file
 * into list_msg, reverses it and adds the first ten entries that pass the filter. AddMoreItem
 * carries on from the shared index field each time the scroll viewer reaches its bottom. Both
 * methods parse each line by splitting on ']' and pass the fields to AddLogItem, which builds one
 * SystemMessageLogItem, chooses plain text, rich text or browser rendering for the message and
 * picks an icon from the app list. The filter buttons and radio buttons set m_type through
 * ChangeType, which always rereads the file from the start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// SystemMessageLogViewer.xaml 的交互逻辑
    /// </summary>
    public partial class SystemMessageLogViewer : UserControl
    {
        /// <summary>
        /// Holds every line of the log file, with "{,}" already turned into line breaks and in
        /// newest-first order after ReadMessageLog reverses it. AddMoreItem pages through this list
        /// without rereading the file.
        /// </summary>
        private List<string> list_msg = new List<string>();
        /// <summary>
        /// Position in list_msg of the last line examined, whether it was shown or skipped. A value
        /// of -1 means no line has been examined yet, so AddMoreItem starts at index + 1 = 0. Only
        /// ReadMessageLog resets it.
        /// </summary>
        private int index = -1;

        /// <summary>
        /// Current type filter. A value of 0 shows every type; any other value shows only entries
        /// whose type, after remapping, equals it. It is set only through ChangeType.
        /// </summary>
        private int m_type;
        /// <summary>
        /// Loaded can be raised more than once. This flag stops later raises from rereading the log
        /// and resetting the list and the scroll position.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Applies the theme styles and decides which filter buttons are visible. The log is first
        /// read in UserControl_Loaded, or right here in local-login mode.
        /// </summary>
        public SystemMessageLogViewer()
        {
            InitializeComponent();

            // The dark theme swaps the backgrounds and gives the buttons the small dark styles.
            // btn1, which btn_Click maps to tag 0 (all types), is marked selected to match the
            // starting m_type of 0.
            if (MainContent.AppExtendedResources == "Dark")
            {
                border.Background = (new BrushConverter().ConvertFromString("#252525")) as Brush;
                grid.Background = (new BrushConverter().ConvertFromString("#2D2D30")) as Brush;
                btn1.Style = (Func.GetResource("APPM.SystemSettingItemSmall2_Selected", null) as Style);
                btn2.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                btn3.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                btn5.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                btn6.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                btn8.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                btn10.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);

                border_loading.Background = (Func.GetResource("MainPageBG", null) as System.Windows.Media.SolidColorBrush);
            }

            // btn8 is shown when at least one of the two exe paths is non-empty; when both are
            // empty strings it is hidden.
            if (Common.mc_exe32 != "" || Common.mc_exe64 != "")
            {
                btn8.Visibility = Visibility.Visible;
            }
            else
            {
                btn8.Visibility = Visibility.Collapsed;
            }

            // In local-login mode only btn2 stays visible, and it is clicked in code. That sets
            // the filter from btn2's tag and reads the log at once. UserControl_Loaded then reads
            // it a second time on first load with the same filter.
            if (Common.UseLocalLogin == "1")
            {
                btn1.Visibility = Visibility.Collapsed;
                btn2.Visibility = Visibility.Visible;
                btn3.Visibility = Visibility.Collapsed;
                btn5.Visibility = Visibility.Collapsed;
                btn6.Visibility = Visibility.Collapsed;
                btn8.Visibility = Visibility.Collapsed;

                btn_Click(btn2, null);
            }

            btn10.Content = Func.GetResource("APPM.k2810", "报单").ToString();
        }

        /// <summary>
        /// Sets the filter and rebuilds the list from the file. ReadMessageLog clears the panel
        /// before reading and logs its own errors, so a read that fails partway leaves a partly
        /// filled list instead of throwing.
        /// </summary>
        public void ChangeType(int type)
        {
            try
            {
                m_type = type;
                ReadMessageLog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton r_btn = sender as RadioButton;
                // Only the checked state triggers a reload. The Tag must hold an integer;
                // otherwise int.Parse throws and the error is only logged.
                if (r_btn.IsChecked.GetValueOrDefault())
                {
                    int type = int.Parse(r_btn.Tag.ToString());
                    ChangeType(type);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch. It clears the panel, the cached lines and the paging
        /// index, and scrolls to the top before reading, so switching filters never mixes old and
        /// new entries.
        /// </summary>
        private void ReadMessageLog()
        {
            stackPanel.Children.Clear();
            list_msg.Clear();
            index = -1;
            scrollViewer.ScrollToVerticalOffset(0);
            try
            {
                string log_path = Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt";
                if (File.Exists(log_path))
                {
                    // The whole file is read every time. "{,}" inside a stored line becomes a line
                    // break, so one file line can carry a message of several lines.
                    StreamReader sr = new StreamReader(log_path);
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Replace("{,}", Environment.NewLine);
                        list_msg.Add(line);
                    }
                    sr.Close();

                    // After reversing, the last line of the file is index 0, so the list shows the
                    // file's last lines first.
                    list_msg.Reverse();

                    // Counts the entries passed to AddLogItem. The loop stops after ten, and later
                    // pages come from AddMoreItem when the user scrolls to the bottom.
                    int add_count = 0;

                    for (int i = 0; i < list_msg.Count; i++)
                    {
                        try
                        {
                            // This check runs before index is set, so index stays on the last line
                            // actually examined and AddMoreItem does not skip the line that would
                            // have been the eleventh.
                            if (add_count >= 10)
                            {
                                break;
                            }

                            // index moves forward even for lines that are later filtered out or
                            // fail to parse, so paging never looks at them again.
                            index = i;

                            // Splitting "[a][b][c]rest" on ']' gives "[a", "[b", "[c" and "rest".
                            // The number of pieces selects the layout below, and the leading '['
                            // of each field is removed afterwards.
                            string[] s_strs = list_msg[i].Split(new char[] { ']' });

                            string s_time = "";
                            string s_time2 = "";
                            string title = "";
                            string msg = "";
                            string appid = "";
                            // These defaults apply when a layout has no type or code piece. "0"
                            // keeps the later int.Parse calls valid, and type 0 never matches a
                            // non-zero filter.
                            string s_type = "0";
                            string s_code = "0";
                            string url = "";

                            // Seven or more pieces hold time, type, code, app id, title, url and
                            // then the message. Six pieces drop the url, five also drop the code,
                            // and four also drop the type.
                            if (s_strs.Length > 6)
                            {
                                s_time = s_strs[0];
                                s_time2 = s_strs[0];
                                s_type = s_strs[1];
                                s_code = s_strs[2];
                                appid = s_strs[3];
                                title = s_strs[4];
                                url = s_strs[5];

                                // The message is the last field and may hold ']' itself, so the
                                // leftover pieces are joined back together with ']'. AddMoreItem
                                // joins them the same way.
                                for (int t = 6; t < s_strs.Length; t++)
                                {
                                    if (msg.Length > 0)
                                    {
                                        msg += "]";
                                    }

                                    msg += s_strs[t];
                                }
                            }
                            else if (s_strs.Length > 5)
                            {
                                s_time = s_strs[0];
                                s_time2 = s_strs[0];
                                s_type = s_strs[1];
                                s_code = s_strs[2];
                                appid = s_strs[3];
                                title = s_strs[4];

                                for (int t = 5; t < s_strs.Length; t++)
                                {
                                    if (msg.Length > 0)
                                    {
                                        msg += "]";
                                    }

                                    msg += s_strs[t];
                                }
                            }
                            else if (s_strs.Length > 4)
                            {
                                s_time = s_strs[0];
                                s_time2 = s_strs[0];
                                s_type = s_strs[1];
                                appid = s_strs[2];
                                title = s_strs[3];

                                for (int t = 4; t < s_strs.Length; t++)
                                {
                                    if (msg.Length > 0)
                                    {
                                        msg += "]";
                                    }

                                    msg += s_strs[t];
                                }
                            }
                            else if (s_strs.Length > 3)
                            {
                                s_time = s_strs[0];
                                s_time2 = s_strs[0];
                                appid = s_strs[1];
                                title = s_strs[2];

                                for (int t = 3; t < s_strs.Length; t++)
                                {
                                    if (msg.Length > 0)
                                    {
                                        msg += "]";
                                    }

                                    msg += s_strs[t];
                                }
                            }
                            else
                            {
                                // Lines with fewer than four pieces, meaning fewer than three ']'
                                // characters, are not shown, although index has already moved past
                                // them.
                                continue;
                            }

                            // At most one leading '[' is removed from each field; a field without
                            // one is used unchanged.
                            if (s_time.StartsWith("["))
                            {
                                s_time = s_time.Substring(1);
                            }
                            if (s_time2.StartsWith("["))
                            {
                                s_time2 = s_time2.Substring(1);
                            }
                            if (appid.StartsWith("["))
                            {
                                appid = appid.Substring(1);
                            }
                            if (title.StartsWith("["))
                            {
                                title = title.Substring(1);
                            }
                            if (msg.StartsWith("["))
                            {
                                msg = msg.Substring(1);
                            }
                            if (s_type.StartsWith("["))
                            {
                                s_type = s_type.Substring(1);
                            }
                            if (s_code.StartsWith("["))
                            {
                                s_code = s_code.Substring(1);
                            }
                            if (url.StartsWith("["))
                            {
                                url = url.Substring(1);
                            }

                            // Types 3, 6 and 8 are treated as type 9. The button with tag 9
                            // (btn10) therefore lists all four, and AddLogItem receives 9 for
                            // them.
                            if (s_type == "3" || s_type == "6" || s_type == "8")
                            {
                                s_type = "9";
                            }

                            // With m_type 0 every line passes. Otherwise a type piece that is not
                            // an integer throws here, and the outer catch logs the line and skips
                            // it.
                            if (m_type != 0 && int.Parse(s_type) != m_type)
                            {
                                continue;
                            }

                            // The first piece is split into date and time by position. For a stamp
                            // laid out as "01-02 12:34:56", Substring(0, 5) gives "01-02" and
                            // Substring(6, 8) gives "12:34:56". A stamp shorter than 14 characters
                            // throws, and the line is skipped without using one of the ten places.
                            s_time = s_time.Substring(0, 5);
                            s_time2 = s_time2.Substring(6, 8);

                            try
                            {
                                // add_count rises before the call. A code piece that is not an
                                // integer throws while the arguments are evaluated, is logged by
                                // the catch below, and still uses one of the ten places.
                                add_count += 1;
                                AddLogItem(title, msg, s_time2, s_time, appid, int.Parse(s_type), int.Parse(s_code), url, false);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Appends the next page of up to ten matching entries from list_msg, starting after index.
        /// It does not reread the file, so lines written since the last ReadMessageLog stay hidden
        /// until ChangeType or the first load reads the file again.
        /// </summary>
        private void AddMoreItem()
        {
            try
            {
                int add_count = 0;

                // When index already points at the last line, the loop body never runs, so
                // scrolling to the bottom again adds nothing.
                for (int i = index + 1; i < list_msg.Count; i++)
                {
                    try
                    {
                        if (add_count >= 10)
                        {
                            break;
                        }

                        // As in ReadMessageLog, index advances before any skip, so filtered or
                        // failing lines are passed over only once.
                        index = i;

                        string[] s_strs = list_msg[i].Split(new char[] { ']' });

                        string s_time = "";
                        string s_time2 = "";
                        string title = "";
                        string msg = "";
                        string appid = "";
                        string s_type = "0";
                        string s_code = "0";
                        string url = "";

                        if (s_strs.Length > 6)
                        {
                            s_time = s_strs[0];
                            s_time2 = s_strs[0];
                            s_type = s_strs[1];
                            s_code = s_strs[2];
                            appid = s_strs[3];
                            title = s_strs[4];
                            url = s_strs[5];
                            // As in ReadMessageLog, the leftover pieces are joined back with ']'.
                            // This method has to parse lines the same way as the loop in
                            // ReadMessageLog, or paged entries will look different from the first
                            // ten.
                            msg = string.Join("]", s_strs, 6, s_strs.Length - 6);
                        }
                        else if (s_strs.Length > 5)
                        {
                            s_time = s_strs[0];
                            s_time2 = s_strs[0];
                            s_type = s_strs[1];
                            s_code = s_strs[2];
                            appid = s_strs[3];
                            title = s_strs[4];
                            msg = string.Join("]", s_strs, 5, s_strs.Length - 5);
                        }
                        else if (s_strs.Length > 4)
                        {
                            s_time = s_strs[0];
                            s_time2 = s_strs[0];
                            s_type = s_strs[1];
                            appid = s_strs[2];
                            title = s_strs[3];
                            msg = string.Join("]", s_strs, 4, s_strs.Length - 4);
                        }
                        else if (s_strs.Length > 3)
                        {
                            s_time = s_strs[0];
                            s_time2 = s_strs[0];
                            appid = s_strs[1];
                            title = s_strs[2];
                            msg = string.Join("]", s_strs, 3, s_strs.Length - 3);
                        }
                        else
                        {
                            continue;
                        }

                        if (s_time.StartsWith("["))
                        {
                            s_time = s_time.Substring(1);
                        }
                        if (s_time2.StartsWith("["))
                        {
                            s_time2 = s_time2.Substring(1);
                        }
                        if (appid.StartsWith("["))
                        {
                            appid = appid.Substring(1);
                        }
                        if (title.StartsWith("["))
                        {
                            title = title.Substring(1);
                        }
                        if (msg.StartsWith("["))
                        {
                            msg = msg.Substring(1);
                        }
                        if (s_type.StartsWith("["))
                        {
                            s_type = s_type.Substring(1);
                        }
                        if (s_code.StartsWith("["))
                        {
                            s_code = s_code.Substring(1);
                        }
                        if (url.StartsWith("["))
                        {
                            url = url.Substring(1);
                        }

                        // This remapping must match the one in ReadMessageLog; otherwise filtering
                        // by 9 would give different results on the first page and on later pages.
                        if (s_type == "3" || s_type == "6" || s_type == "8")
                        {
                            s_type = "9";
                        }

                        if (m_type != 0 && int.Parse(s_type) != m_type)
                        {
                            continue;
                        }

                        // A stamp shorter than 14 characters throws here, and the outer catch logs
                        // the line and skips it.
                        s_time = s_time.Substring(0, 5);
                        s_time2 = s_time2.Substring(6, 8);

                        try
                        {
                            add_count += 1;
                            AddLogItem(title, msg, s_time2, s_time, appid, int.Parse(s_type), int.Parse(s_code), url, false);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// A message counts as HTML when it contains "&lt;br&gt;", or when it contains "&lt;/" or
        /// "/&gt;" together with a '&gt;'. The pattern "&lt;*&gt;" means zero or more '&lt;'
        /// followed by '&gt;', so it matches any '&gt;'. For example, "a&lt;/b" gives false and
        /// "a&lt;/b&gt;" gives true.
        /// </summary>
        private bool IsHTML(string str)
        {
            if (str.Contains("<br>"))
            {
                return true;
            }

            var regVarance = new Regex(@"</|/>");
            var varance = regVarance.IsMatch(str);

            var regVar2iance = new Regex(@"<*>");
            var var2iance = regVar2iance.IsMatch(str);

            return (varance && var2iance);
        }

        /// <summary>
        /// Builds one SystemMessageLogItem from parsed fields and adds it to the panel. time goes
        /// to txt_time and date to txt_date, and the readers pass the time part before the date
        /// part. Any error is logged, and the item is then not added.
        /// </summary>
        public void AddLogItem(string title, string msg, string time, string date, string appid, int type, int code, string url, bool isRealTime)
        {
            try
            {
                SystemMessageLogItem msg_item = new SystemMessageLogItem();

                msg_item.txt_appname.Text = title;

                // HTML messages are rendered in one of two ways chosen by HtmlAnnounceDisplayMode;
                // every other message is set as plain text in txt_info.
                if (IsHTML(msg))
                {
                    bool is_err = false;

                    // In mode "1" the message is wrapped in body and font tags, colored for the
                    // theme, and set as the text of text_temp while richTextBox_html is made
                    // visible. Any exception sets is_err so that the browser path below runs
                    // instead.
                    if (Common.HtmlAnnounceDisplayMode == "1")
                    {
                        string html = "";

                        if (MainContent.AppExtendedResources == "Dark")
                        {
                            html += "<body bgcolor='#333337'>";
                            html += "<font color='#D1D1D1' size='3'>";
                        }
                        else
                        {
                            html += "<body>";
                            html += "<font size='2'>";
                        }
                        html += msg;
                        html += "</font>";
                        html += "</body>";

                        try
                        {
                            msg_item.text_temp.Text = html;
                            msg_item.richTextBox_html.Visibility = Visibility.Visible;
                        }
                        catch (Exception ex)
                        {
                            is_err = true;
                            Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }

                    // The single '|' evaluates both sides. The browser path runs for any mode
                    // other than "1", and also when the mode "1" path failed.
                    if (Common.HtmlAnnounceDisplayMode != "1" | is_err)
                    {
                        msg_item.webBrowser.Visibility = Visibility.Visible;

                        // The page declares UTF-8 so that non-ASCII message text is read correctly
                        // from the file. scroll='no' turns off the page's own scroll bar.
                        string html = "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>";

                        if (MainContent.AppExtendedResources == "Dark")
                        {
                            html += "<body bgcolor='#333337' scroll='no'>";
                            html += "<font size='2' color='#D1D1D1'>";
                        }
                        else
                        {
                            html += "<body scroll='no'>";
                            html += "<font size='2'>";
                        }
                        html += msg;
                        html += "</font>";
                        html += "</body>";

                        // The page is written to a file in the announce folder under the root
                        // path, which is created on first use, and is then loaded through a file
                        // Uri.
                        if (!System.IO.Directory.Exists(Prop.AppGlobalRootPath + "announce"))
                        {
                            System.IO.Directory.CreateDirectory(Prop.AppGlobalRootPath + "announce");
                        }

                        // Each item gets a new GUID file name, so every browser-rendered message
                        // writes a separate file, even when the same entry is shown again after a
                        // filter change.
                        string g_s = Guid.NewGuid().ToString();
                        string upath = Prop.AppGlobalRootPath + "announce/" + g_s + ".html";

                        StreamWriter sw = new StreamWriter(upath);
                        sw.WriteLine(html);
                        sw.Close();

                        // new Uri needs an absolute path here. If the root path is relative the
                        // constructor throws, and the item is not added.
                        Uri uri = new Uri(upath);
                        msg_item.webBrowser.Source = uri;
                        msg_item.webBrowser.Margin = new Thickness(10, 0, 10, 30);

                    }
                }
                else
                {
                    msg_item.txt_info.Visibility = Visibility.Visible;
                    msg_item.txt_info.Text = msg;
                }

                msg_item.txt_time.Text = time;

                msg_item.txt_date.Text = date;

                msg_item.type = type;
                msg_item.msgCode = code.ToString();
                msg_item.txt_url.Text = url;

                // The url label is shown only for a non-empty url piece; lines with fewer than
                // seven pieces pass an empty url.
                if (msg_item.txt_url.Text != null && msg_item.txt_url.Text != "")
                {
                    msg_item.txt_url.Visibility = Visibility.Visible;
                }

                // Entries from ReadMessageLog and AddMoreItem have already passed the filter, so
                // this only collapses items from other callers whose type differs from m_type.
                // Collapsed items stay in the panel.
                if (m_type != 0 && m_type != type)
                {
                    msg_item.Visibility = Visibility.Collapsed;
                }

                // The icon is copied from the app list entry whose appId equals appid. The version
                // and app-manager settings decide which panel is searched, and if nothing matches
                // or the search throws, the main window icon is used.
                bool get_image = false;

                try
                {
                    // Both panels are searched here. break leaves only the current loop, so the
                    // stackPanel2 search still runs, and a match there replaces one found in
                    // stackPanel1.
                    if (Common.version_type == Common.VersionType.EvviViaOEM && !Common.IsM2)
                    {
                        foreach (var child in AppList.self.stackPanel1.Children)
                        {
                            AppListItem appItem = child as AppListItem;

                            if (appItem != null)
                            {
                                if (appItem.appId == appid && appItem.image.Source != null)
                                {
                                    msg_item.image.Source = appItem.image.Source;
                                    get_image = true;
                                    break;
                                }
                            }
                        }

                        foreach (var child in AppList.self.stackPanel2.Children)
                        {
                            AppListItem appItem = child as AppListItem;

                            if (appItem != null)
                            {
                                if (appItem.appId == appid && appItem.image.Source != null)
                                {
                                    msg_item.image.Source = appItem.image.Source;
                                    get_image = true;
                                    break;
                                }
                            }
                        }
                    }
                    else if (MainContent.NewAppManager == "1")
                    {
                        // The typed foreach casts every child, so a child of another type throws
                        // InvalidCastException. The catch below handles it and the item falls back
                        // to the window icon.
                        foreach (AppListItemSmall appItem in AppManagement.self.stackPanel.Children)
                        {
                            if (appItem.appId == appid && appItem.image.Source != null)
                            {
                                msg_item.image.Source = appItem.image.Source;
                                get_image = true;
                                break;
                            }
                        }
                    }
                    else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                    {
                        // The same cast rule applies here: one child that is not an
                        // AppListItemBig2 ends the search and leaves the window icon.
                        foreach (AppListItemBig2 appItem in AppList3.self.wrapPanel.Children)
                        {
                            if (appItem.appId == appid && appItem.image.Source != null)
                            {
                                msg_item.image.Source = appItem.image.Source;
                                get_image = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    get_image = false;
                    Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

                if (!get_image)
                {
                    msg_item.image.Source = Prop.MainWindow.Icon;
                }

                // Real-time items go on top, matching the newest-first order. Items from the
                // readers are appended below the ones already shown.
                if (isRealTime)  //是否即時
                {
                    stackPanel.Children.Insert(0, msg_item);
                }
                else
                {
                    stackPanel.Children.Add(msg_item);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Handles the seven filter buttons. It resets all of them to the unselected style for the
        /// current theme, marks the clicked one as selected, and then applies its Tag as the type
        /// filter. Tags 0, 1, 2, 4, 5, 7 and 9 map to btn1, btn2, btn3, btn5, btn6, btn8 and btn10,
        /// and tag 0 means all types.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //btn1, 2, 3, 5, 6, 8, 10
                if (MainContent.AppExtendedResources == "Dark")
                {
                    btn1.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                    btn2.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                    btn3.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                    btn5.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                    btn6.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                    btn8.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                    btn10.Style = (Func.GetResource("APPM.SystemSettingItemSmall2", null) as Style);
                }
                else
                {
                    btn1.Style = (Func.GetResource("APPM.SystemSettingItem", null) as Style);
                    btn2.Style = (Func.GetResource("APPM.SystemSettingItem", null) as Style);
                    btn3.Style = (Func.GetResource("APPM.SystemSettingItem", null) as Style);
                    btn5.Style = (Func.GetResource("APPM.SystemSettingItem", null) as Style);
                    btn6.Style = (Func.GetResource("APPM.SystemSettingItem", null) as Style);
                    btn8.Style = (Func.GetResource("APPM.SystemSettingItem", null) as Style);
                    btn10.Style = (Func.GetResource("APPM.SystemSettingItem", null) as Style);
                }

                Style tempStyle = (Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style);

                if (MainContent.AppExtendedResources == "Dark")
                {
                    tempStyle = (Func.GetResource("APPM.SystemSettingItemSmall2_Selected", null) as Style);
                }

                // The constructor also calls this with btn2 as sender and null event args. A
                // sender that is not a Button makes this line throw, and the error is only logged.
                string tag = (sender as Button).Tag.ToString();
                switch (tag)
                {
                    case "0":
                        btn1.Style = tempStyle;
                        break;

                    case "1":
                        btn2.Style = tempStyle;
                        break;

                    case "2":
                        btn3.Style = tempStyle;
                        break;

                    case "4":
                        btn5.Style = tempStyle;
                        break;

                    case "5":
                        btn6.Style = tempStyle;
                        break;

                    case "7":
                        btn8.Style = tempStyle;
                        break;

                    case "9":
                        btn10.Style = tempStyle;
                        break;
                }

                // The tag string doubles as the filter value, so a tag missing from the switch
                // still filters the list but leaves every button unselected.
                int type = int.Parse(tag.ToString());
                ChangeType(type);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Reads the log only on the first load, with whatever m_type is set at that point: 0, or
        /// the btn2 tag in local-login mode.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                ReadMessageLog();
            }
        }

        /// <summary>
        /// Loads the next page when the view reaches the bottom. A ScrollableHeight of 0 means the
        /// content fits without scrolling, so no further page loads through scrolling while the
        /// shown items do not fill the view.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (scrollViewer.ScrollableHeight > 0 && scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight)
                {
                    AddMoreItem();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
