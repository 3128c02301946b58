/*
 * The partial class drives the position grid's context menu, column layout, copy-to-spreadsheet
 * output and order-box launching. Menu clicks come into subitem_Click, which reads the clicked
 * item's Tag and routes to RTD copying, total-row toggling, column freezing, the column-setting
 * dialog, CSV export or other apps. Column visibility and display order are kept as two
 * comma-separated lists in app common properties: SaveColumnSetting writes them and
 * RestoreColumnSetting reads them back on first load. ShowOrderBox opens either a fast order
 * window or the standard order box from a PositionData row, and tracks fast windows in
 * Common.dict_orderWin until they close.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        /// <summary>
        /// Routes a context-menu click by the string form of its Tag: four text tags are checked
        /// first, and any other tag must parse as an integer from 1 to 6. A tag that is not one of
        /// the four words and not numeric makes int.Parse throw, which the catch below logs.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                // Tag.ToString() is called again in each branch, so a menu item with a null Tag
                // throws here and is only logged.
                if (item.Tag.ToString() == "log")
                {
                    Common.PrintLog();
                }
                else if (item.Tag.ToString() == "rtd")
                {
                    CopyRTD();
                }
                else if (item.Tag.ToString() == "rtd_this")
                {
                    // Copies formulas for the selected row only; with no selection, or a selected
                    // item that is not a PositionData, nothing is copied and the clipboard is left
                    // as it was.
                    if (myDataGrid.SelectedItem != null)
                    {
                        PositionData data = myDataGrid.SelectedItem as PositionData;
                        if (data != null)
                        {
                            CopyRTD(data.BrokerID + "-" + data.Account, data.Symbol);
                        }
                    }
                }
                else if (item.Tag.ToString() == "sum")
                {
                    // Flipping the flag and then writing "1" or "0" to UserSetting.ini under
                    // section OrderManager, key IsShowTotalRow, means the next session starts in
                    // the same state.
                    positionDataContext.IsShowTotalRow = !positionDataContext.IsShowTotalRow;
                    // AppRootPath is joined directly to the file name, so it must already end with
                    // a path separator.
                    string UserSettingPath = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                    if (positionDataContext.IsShowTotalRow)
                    {
                        TCoreAPI.Util.WriteString("OrderManager", "IsShowTotalRow", "1", UserSettingPath, "utf-8");
                        // Shows the total row at five units taller than the shared RowHeight;
                        // setting it to 0 in the else branch hides it without removing it.
                        Common.SumPositionData.RowHeight = UserControl4.RowHeight + 5;
                    }
                    else
                    {
                        TCoreAPI.Util.WriteString("OrderManager", "IsShowTotalRow", "0", UserSettingPath, "utf-8");
                        Common.SumPositionData.RowHeight = 0;
                    }
                }
                else
                {
                    // Numeric tags: 1 toggles column freezing, 2 opens the column dialog, 3
                    // exports CSV, 4 opens an order box for the selected row, 5 launches another
                    // app with the row's symbol, 6 publishes a chart request.
                    int tagValue = int.Parse(item.Tag.ToString());
                    if (tagValue == 1)
                    {
                        // Acts as a toggle: when columns are already frozen, frozenColumnIndex is
                        // reset to -1 so the count below becomes 0 and freezing is released.
                        // Otherwise frozenColumnIndex, set elsewhere, is kept; for example 2
                        // freezes 3 columns.
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        I4Framework.Func.SetAppCommonProperty("OrderManager_PositionFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false);

                        // After the count is stored as a common property, a syncExecApp message
                        // with the new count is sent so other listeners can apply the same freeze.
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.syncExecApp, myDataGrid.FrozenColumnCount, "OrderManager_PositionFrozenColumn");
                    }
                    else if (tagValue == 2)
                    {
                        // The mouse position relative to the menu item is turned into screen
                        // coordinates, but ShowSettingWindow centres the dialog on its owner and
                        // does not use the point.
                        Point point1 = Mouse.GetPosition(item);
                        Point point = item.PointToScreen(point1);
                        ShowSettingWindow(point);
                    }
                    else if (tagValue == 3)
                    {
                        // The trailing 2 and the localized Position title are passed straight to
                        // Common.ExportCsv; what they control is decided there.
                        Common.ExportCsv(myDataGrid, I4Framework.Func.GetResource("TradeReport.k623", "Position").ToString(), 2);
                    }
                    else if (tagValue == 4)
                    {
                        // Passing false for isCheckOrderBoxType makes this menu path always use
                        // the standard order box, never the fast one.
                        PositionData data = myDataGrid.SelectedItem as PositionData;
                        if (data == null) return;
                        ShowOrderBox(data, 1, 0, false);
                    }
                    else if (tagValue == 5)
                    {
                        // With no remembered row the string stays empty, so the message carries
                        // just the app ID and a trailing "?".
                        string symbol_broker_acc = "";
                        if (temp_position_data != null)
                        {
                            symbol_broker_acc = temp_position_data.Symbol + "," + temp_position_data.BrokerID + "," + temp_position_data.Account;
                            TCoreAPI.DataObject dataObj = new TCoreAPI.DataObject();
                            dataObj.Symbol = temp_position_data.Symbol;
                            dataObj.BrokerID = temp_position_data.BrokerID;
                            dataObj.Account = temp_position_data.Account;
                        }
                        // The target app ID comes from a common property; the literal is only the
                        // fallback used when that property is not set.
                        string appID = I4Framework.Func.GetAppCommonProperty("AppID_DomTrader", "A00026").ToString();
                        I4Framework.Func.SendMessage(System.Windows.Application.Current, I4Framework.Define.MessageType.syncExecApp,
                             appID + "?" + symbol_broker_acc, "I4_ExecApp");
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[subitem_Click] " + appID + "?" + symbol_broker_acc);
                    }
                    else if (tagValue == 6)
                    {
                        if (temp_position_data != null)
                        {
                            object topicData = null;
                            // Publishes the symbol on the MCOPENCHART topic; topicData is passed
                            // by ref and is not read afterwards.
                            QuoteAPI.TopicPublish("MCOPENCHART", 1, temp_position_data.Symbol, ref topicData);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "TopicPublish MCOPENCHART " + temp_position_data.Symbol);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in the handler ends here, so a bad click is only logged and the
                // menu stays usable.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// With both arguments given, copies one row of RTD formulas; if either is null, copies one
        /// row per item in the grid, in grid order. In both cases the header from getcopyheader
        /// comes first and the whole text replaces the clipboard content.
        /// </summary>
        private void CopyRTD(string BrokerAcc = null, string Symbol = null)
        {
            try
            {
                string value = "";

                // The header always comes first, so the pasted block starts with the system
                // formula line and the column title line.
                value = getcopyheader();

                // Passing only one of the two arguments still takes the all-rows path, because
                // either null is enough.
                if (BrokerAcc == null || Symbol == null)
                {
                    // The foreach casts every grid item to PositionData, so any other item type
                    // throws and nothing is copied.
                    foreach (PositionData data in myDataGrid.Items)
                    {
                        string BrokerAccount = data.BrokerID + "-" + data.Account;
                        string SymbolTemp = data.Symbol;

                        value += GetCopyALLToRTD(BrokerAccount, SymbolTemp);
                    }
                }
                else
                {
                    value += GetCopyALLToRTD(BrokerAcc, Symbol);
                }
                // Cells are tab-separated and rows end in Environment.NewLine, so pasting into a
                // spreadsheet places each formula in its own cell.
                Clipboard.SetText(value, TextDataFormat.UnicodeText);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the first two lines of the copied text: one RTD formula that sets the system
        /// connection, then the RTDHeader titles joined by tabs. If an exception occurs, the text
        /// built so far is returned, which may be empty.
        /// </summary>
        private string getcopyheader()
        {
            string temp_ItemName10 = "";

            try
            {
                string System_Name = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
                string Real_Path = I4Framework.Prop.AppManagerPath;
                // Doubles each backslash: "\\" in a regular literal is one backslash, and @"\" is
                // another. For example C:\App\ becomes C:\\App\\, which matches the doubled
                // separators in the Components suffix added below.
                Real_Path = Real_Path.Replace(@"\", "\\" + @"\");
                string AppServiceKey = I4Framework.Prop.AppServiceKey;

                //20210808 add decrypt token
                AppServiceKey = TCoreAPI.Util.RSADecrypt(AppServiceKey);
                // If decryption gives back an empty result, the stored key is used as it is, so
                // both encrypted and plain keys produce a formula.
                if (string.IsNullOrEmpty(AppServiceKey))
                {
                    AppServiceKey = I4Framework.Prop.AppServiceKey;
                }

                // The formula ends with a tab and a newline, so it takes one cell on a line of its
                // own above the title row.
                temp_ItemName10 = "=RTD(\"IRTDT\",,\"System\",\"" + System_Name + "\",\"" + AppServiceKey + "\",\"" + Real_Path + @"TCoreRelease\\Components\\"
                    + "\")" + "\t" + Environment.NewLine;

                // Joins titles with tabs and ends the last one with a newline instead of a tab; an
                // empty RTDHeader adds no title line at all.
                for (int i = 0; i < RTDHeader.Count; i++)
                {
                    if (i != RTDHeader.Count - 1)
                    {
                        temp_ItemName10 += RTDHeader[i] + "\t";
                    }
                    else
                    {
                        temp_ItemName10 += RTDHeader[i] + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            { I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); }

            return temp_ItemName10;
        }

        /// <summary>
        /// Builds one tab-separated line holding one RTD Position formula per RTDList entry for the
        /// given "BrokerID-Account" and symbol. An empty RTDList yields an empty string, so that
        /// row adds nothing to the copy.
        /// </summary>
        private string GetCopyALLToRTD(string broker_acc, string symbol)
        {
            string temp_ItemName10 = "";

            try
            {
                for (int i = 0; i < RTDList.Count; i++)
                {
                    if (i != RTDList.Count - 1)
                    {
                        // The symbol argument is opened with a quote but not closed here, so each
                        // RTDList entry must supply the closing quote and the rest of the
                        // formula's arguments and parentheses.
                        temp_ItemName10 += "=RTD(\"IRTDT\",,\"Position\",\"" + broker_acc + "\",\"" + symbol + RTDList[i] + "\t";
                    }
                    else
                    {
                        temp_ItemName10 += "=RTD(\"IRTDT\",,\"Position\",\"" + broker_acc + "\",\"" + symbol + RTDList[i] + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return temp_ItemName10;
        }

        /// <summary>
        /// Opens the column-setting dialog as a modal window centred on its owner and blocks until
        /// it closes; the point argument is not used.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow window = new ColumnSettingWindow(this);
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the check states from ColumnSettingWindow.colDatas to the grid's text and
        /// template columns by matching header text to each entry's Name, then saves the resulting
        /// layout. Columns of other types, columns with a null header, and columns whose header
        /// matches no entry keep their current visibility.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (object object1 in myDataGrid.Columns)
                {
                    DataGridTextColumn col0 = object1 as DataGridTextColumn;
                    if (col0 != null && col0.Header != null)
                    {
                        foreach (ColumnData data0 in ColumnSettingWindow.colDatas)
                        {
                            // Stops at the first matching entry, so if two entries share a name,
                            // only the first one counts.
                            if (col0.Header.ToString() == data0.Name)
                            {
                                col0.Visibility = data0.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            else if (col0.Header.ToString() == "" && data0.Name == I4Framework.Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                // A column with an empty header is matched to the entry named with
                                // the localized K-Bar title, so that headerless column can still
                                // be shown or hidden from the dialog.
                                col0.Visibility = data0.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn col1 = object1 as DataGridTemplateColumn;
                        if (col1 != null && col1.Header != null)
                        {
                            foreach (ColumnData data0 in ColumnSettingWindow.colDatas)
                            {
                                if (col1.Header.ToString() == data0.Name)
                                {
                                    col1.Visibility = data0.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                else if (col1.Header.ToString() == "" && data0.Name == I4Framework.Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    col1.Visibility = data0.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Saving after every change keeps the stored lists in step with what the grid now
                // shows.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes two comma-separated lists, one entry per text or template column in Columns
        /// order: 1 or 0 for visible, then the column's DisplayIndex. For example three columns
        /// with the first hidden and the first two swapped store "0,1,1" and "1,0,2". Columns of
        /// any other type add no entry.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> visibilityList = new List<int>();
                List<int> indexList = new List<int>();
                foreach (object object1 in myDataGrid.Columns)
                {
                    DataGridTextColumn col0 = object1 as DataGridTextColumn;
                    if (col0 != null)
                    {
                        visibilityList.Add(col0.Visibility == Visibility.Visible ? 1 : 0);
                        indexList.Add(col0.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn col1 = object1 as DataGridTemplateColumn;
                        if (col1 != null)
                        {
                            visibilityList.Add(col1.Visibility == Visibility.Visible ? 1 : 0);
                            indexList.Add(col1.DisplayIndex);
                        }
                    }
                }
                // The last argument to SetAppCommonProperty is false in both calls;
                // RestoreColumnSetting reads these same two keys back.
                I4Framework.Func.SetAppCommonProperty("OrderManager_PositionColumnVisibleNew", string.Join(",", visibilityList.ToArray()), false);
                I4Framework.Func.SetAppCommonProperty("OrderManager_PositionColumnIndexNew", string.Join(",", indexList.ToArray()), false);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reapplies the saved visibility list and display-order list to the grid, then hides every
        /// column whose header is empty, null or NULLCOL. An empty stored string skips its part, so
        /// a first run keeps the XAML layout apart from the unnamed-column hiding.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string columnVisibleString = I4Framework.Func.GetAppCommonProperty("OrderManager_PositionColumnVisibleNew", "").ToString();
                string columnIndexString = I4Framework.Func.GetAppCommonProperty("OrderManager_PositionColumnIndexNew", "").ToString();

                // Only values other than "0" make a column visible, so any other text in the list,
                // such as "1", shows the column.
                if (columnVisibleString != "")
                {
                    string[] hiddenStrings = columnVisibleString.Split(new Char[] { ',' });
                    List<string> hiddenList = new List<string>(hiddenStrings);
                    //20210611 check new col index is hidden
                    if (hiddenList.Count < myDataGrid.Columns.Count)
                    {
                        // When the grid has more columns than were saved, each extra column gets a
                        // "0" so it starts hidden. If an order list was saved, its own position is
                        // appended too. For example 3 saved entries and 5 columns add "0","0" and
                        // ",3",",4", which keeps the new columns at the end.
                        for (int i = 1; i <= (myDataGrid.Columns.Count - hiddenStrings.Length); i++)
                        {
                            hiddenList.Add("0");
                            if (columnIndexString != "")
                            {
                                columnIndexString += "," + (hiddenStrings.Length - 1 + i);
                            }
                        }
                    }

                    foreach (object object1 in myDataGrid.Columns)
                    {
                        DataGridTextColumn col0 = object1 as DataGridTextColumn;
                        if (col0 != null)
                        {
                            if (col0 != null)
                            {
                                // Visibility is looked up by the column's position in Columns, not
                                // by DisplayIndex; saved entries past the column count are
                                // ignored.
                                int colIndex = myDataGrid.Columns.IndexOf(col0);
                                if (hiddenList.Count > colIndex)
                                {
                                    if (hiddenList[colIndex] == "0")
                                    {
                                        col0.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        col0.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                        else
                        {
                            DataGridTemplateColumn col1 = object1 as DataGridTemplateColumn;
                            if (col1 != null)
                            {
                                int colIndex = myDataGrid.Columns.IndexOf(col1);
                                if (hiddenList.Count > colIndex)
                                {
                                    if (hiddenList[colIndex] == "0")
                                    {
                                        col1.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        col1.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                    }
                }

                // The order list holds, for each column position, its saved DisplayIndex, and it
                // must be a permutation of 0..n-1: a value outside that range or a repeated value
                // throws or leaves gaps.
                if (columnIndexString != "")
                {
                    string[] tempIndexStrings = columnIndexString.Split(new Char[] { ',' });
                    int[] tempIndex = new int[tempIndexStrings.Length];
                    for (int i = 0; i < tempIndexStrings.Length; i++)
                    {
                        // Inverts the list so that tempIndex[d] is the column that should appear
                        // at display position d. For example saved "2,0,1" gives tempIndex
                        // [1,2,0].
                        tempIndex[int.Parse(tempIndexStrings[i])] = i;
                    }
                    // Assigning display positions from 0 upward places each column after the ones
                    // already fixed, so later moves only shift columns that are not yet placed.
                    // With [1,2,0], column 1 goes to 0, column 2 goes to 1 and column 0 goes to 2.
                    for (int i = 0; i < tempIndex.Length; i++)
                    {
                        if (myDataGrid.Columns.Count > tempIndex[i])
                        {
                            myDataGrid.Columns[tempIndex[i]].DisplayIndex = i;
                        }
                    }
                }

                //隱藏無名欄位
                foreach (object object1 in myDataGrid.Columns)
                {
                    DataGridTextColumn col0 = object1 as DataGridTextColumn;
                    if (col0 != null)
                    {
                        // Runs after the saved settings are applied, so headerless columns and
                        // columns titled NULLCOL (spaces trimmed) stay hidden whatever the saved
                        // list says.
                        if (col0 != null && (col0.Header == null || col0.Header.ToString() == "" || col0.Header.ToString().Trim(' ') == "NULLCOL"))
                        {
                            col0.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn col1 = object1 as DataGridTemplateColumn;
                        if (col1 != null && col1 != null)
                        {
                            if (col1.Header == null || col1.Header.ToString() == "" || col1.Header.ToString().Trim(' ') == "NULLCOL")
                            {
                                col1.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Before the context menu shows, updates the text and icon of the Tag "1" menu item to
        /// release or freeze columns, based on whether any column is frozen now. When the
        /// OrderManagerRTD global value is "1", it also enables the copy-this-row RTD item only
        /// while a row is selected.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                DataGrid dg = sender as DataGrid;
                if (dg != null)
                {
                    // A new Image is created each time the menu opens, because a WPF element can
                    // only have one visual parent.
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        foreach (object o in myDataGrid.ContextMenu.Items)
                        {
                            MenuItem Mitem = o as MenuItem;
                            if (Mitem != null && Mitem.Tag != null && Mitem.Tag.ToString() == "1")
                            {
                                Mitem.Header = I4Framework.Func.GetResource("TradeReport.k61", "Release Column").ToString();
                                Image image = new Image();
                                image.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                                image.Height = 18;
                                image.Width = 18;
                                Mitem.Icon = image;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (object o in myDataGrid.ContextMenu.Items)
                        {
                            MenuItem Mitem = o as MenuItem;
                            if (Mitem != null && Mitem.Tag != null && Mitem.Tag.ToString() == "1")
                            {
                                Mitem.Header = I4Framework.Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                                Image image = new Image();
                                image.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                                image.Height = 18;
                                image.Width = 18;
                                Mitem.Icon = image;
                                break;
                            }
                        }
                    }
                }
                // When the value is not "1", the rtd_this item keeps whatever enabled state it had
                // before.
                string rtd_visible = I4Framework.Func.GetAppGlobalPermanentData("OrderManagerRTD", "0", false).ToString();
                if (rtd_visible == "1")
                {
                    foreach (object o in myDataGrid.ContextMenu.Items)
                    {
                        MenuItem Mitem = o as MenuItem;
                        if (Mitem != null && Mitem.Tag != null && Mitem.Tag.ToString() == "rtd_this")
                        {
                            if (myDataGrid.SelectedItem != null)
                            {
                                Mitem.IsEnabled = true;
                            }
                            else
                            {
                                Mitem.IsEnabled = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs its setup only on the first Loaded event, since Loaded can fire again when the
        /// control is re-parented. It applies the saved symbol filter, reads column and button
        /// options from the control's Tag, builds the context menu and restores saved columns.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    // An empty TargetSymbolList means no filter; otherwise the comma-separated
                    // symbols are passed as the filter list.
                    string default_filter = I4Framework.Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (default_filter == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        List<string> list2 = default_filter.Split(new Char[] { ',' }).ToList();
                        SetFilter(list2);
                    }

                    try
                    {
                        bool bColumnHeader = true;
                        //Tag : [0,1]:0-
                        if (this.Tag != null)
                        {
                            // The Tag has the form "buttons,header:columns", "buttons:columns" or
                            // just "columns". For example "0,1:0-3,7" hides grid_buttons and shows
                            // only columns 0, 1, 2, 3 and 7.
                            string tagString = this.Tag.ToString();
                            string[] strColumnHeader = new string[0];
                            // IndexOf must be greater than 0, so a Tag that starts with a colon is
                            // treated as a plain column list.
                            if (tagString.IndexOf(":") > 0)
                            {
                                string[] strtemp = tagString.Split(':');
                                // A "0" as the first flag hides the button strip; a "0" as the
                                // second flag clears bColumnHeader.
                                if (strtemp[0].Contains(','))
                                {
                                    string[] strgridbtn = strtemp[0].Split(',');
                                    if (strgridbtn[0] == "0")
                                    {
                                        this.grid_buttons.Visibility = Visibility.Collapsed;
                                    }
                                    if (strgridbtn[1] == "0")
                                    {
                                        bColumnHeader = false;
                                    }
                                }
                                else
                                {
                                    if (strtemp[0] == "0")
                                    {
                                        this.grid_buttons.Visibility = Visibility.Collapsed;
                                    }
                                }
                                // An empty part after the colon leaves strColumnHeader empty, so
                                // column visibility from XAML is kept.
                                if (strtemp[1].Trim() != "")
                                {
                                    strColumnHeader = strtemp[1].Split(',');

                                }
                            }
                            else
                            {
                                strColumnHeader = tagString.Split(',');
                            }

                            List<string> showcols = new List<string>();
                            for (int m = 0; m < strColumnHeader.Length; m++)
                            {
                                string strTemp = strColumnHeader[m];
                                // A range such as "2-5" adds every index from 2 to 5. A part that
                                // is not numeric is skipped, and a range whose start is greater
                                // than its end adds nothing.
                                if (strTemp.Contains("-"))
                                {
                                    try
                                    {
                                        string[] arrCols = strTemp.Split('-');
                                        int start = 0;
                                        int end = 0;
                                        // The text after a second dash is never read, so "1-3-9"
                                        // is treated as "1-3".
                                        if (int.TryParse(arrCols[0], out start) && int.TryParse(arrCols[1], out end))
                                        {
                                            for (int k = start; k <= end; k++)
                                            {
                                                showcols.Add(k.ToString());
                                            }
                                        }
                                    }
                                    catch (Exception) { }
                                }
                                else
                                {
                                    showcols.Add(strTemp);
                                }
                            }
                            // Columns are matched by comparing the index as text, so "05" does not
                            // select column 5, and every column not listed is collapsed.
                            if (showcols.Count > 0)
                            {
                                for (int n = 0; n < myDataGrid.Columns.Count; n++)
                                {
                                    if (showcols.Contains(n.ToString()))
                                    {
                                        myDataGrid.Columns[n].Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        myDataGrid.Columns[n].Visibility = Visibility.Collapsed;
                                    }
                                }
                            }

                        }
                        // The context menu is built and its opening handler attached here, so
                        // before the first load the grid has no menu from this code.
                        myDataGrid.ContextMenu = CreateContentMenu();
                        myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;
                        // The display-index change handler is detached while the saved order is
                        // applied, so these changes do not raise it, then attached again.
                        myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                        RestoreColumnSetting();
                        myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses the check box Tag as the broker account and sends an add or remove analysis message
        /// for it, then recomputes the select-all state and reapplies the filter.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var chkBox = sender as CheckBox;
                if (chkBox != null && chkBox.Tag != null)
                {
                    // The Tag object is sent as it is, without conversion, as the message payload.
                    var broker_acc = chkBox.Tag;
                    bool ischecked = chkBox.IsChecked ?? false;
                    if (ischecked)
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.syncExecApp, broker_acc, "OrderManager_PositionAddAnalysis");
                    }
                    else
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.syncExecApp, broker_acc, "OrderManager_PositionRemoveAnalysis");
                    }

                    // IsAnalysisAll ends up true only if at least one row allows analysis and
                    // every such row has IsAnalysis set. For example rows allowing analysis with
                    // IsAnalysis true and false give false, and a grid where no row allows
                    // analysis gives false.
                    sodata.IsAnalysisAll = false;
                    if (myDataGrid.Items.Count > 0)
                    {
                        // Rows that do not allow analysis are skipped, so they never clear the
                        // select-all state.
                        bool check = true;
                        int checkCount = 0;
                        foreach (PositionData data in myDataGrid.Items)
                        {
                            if (data.EnableAnalysis)
                            {
                                checkCount += 1;
                                if (!data.IsAnalysis)
                                {
                                    check = false;
                                    break;
                                }
                            }
                        }
                        if (checkCount > 0)
                        {
                            sodata.IsAnalysisAll = check;
                        }
                    }
                    // Reapplying the filter with null refreshes the rows after the analysis
                    // change.
                    SetFilter(null);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps the clicked button's Tag to ShowOrderBox arguments for the selected row: "0", "1"
        /// and "2" pass sides 0, 1 and 2 with type 1, and "3" passes side 1 with type 2. Other Tag
        /// values do nothing.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var btnGrid = sender as Grid;
                if (btnGrid != null && btnGrid.Tag != null)
                {
                    // Rows flagged IsTopMost open no order box.
                    PositionData data = myDataGrid.SelectedItem as PositionData;
                    if (data.IsTopMost)
                    {
                        return;
                    }
                    if (btnGrid.Tag.ToString() == "0")
                    { 
                        ShowOrderBox(data, 0, 1); 
                    }
                    else if (btnGrid.Tag.ToString() == "1")
                    {
                        ShowOrderBox(data, 1, 1);
                    }
                    else if (btnGrid.Tag.ToString() == "2")
                    { 
                        ShowOrderBox(data, 2, 1); 
                    }
                    else if (btnGrid.Tag.ToString() == "3")
                    {
                        ShowOrderBox(data, 1, 2); 
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens an order window for a position row: side and type pick the quantity and mode
        /// passed on. The fast order box is used only when the OrderBoxType check, an
        /// OrderManager_STK value of "0" and isCheckOrderBoxType all hold; otherwise NewOrderBox is
        /// used with a list of the user's broker accounts.
        /// </summary>
        private void ShowOrderBox(PositionData pdata, int side, int type, bool isCheckOrderBoxType = true)
        {
            try
            {
                // Both type 0 branches below replace this value with the trade-preference
                // ORDER_QTY for the symbol.
                int qty = 1;
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    qty = 100; //Order Qty固定100口
                }

                // Joins accounts from the account map and then the account-group map as
                // "BrokerID,Account", skipping any pair already present, so each pair appears once
                // in first-seen order.
                List<string> BrokerAccountList = new List<string>();
                foreach (TCTradeWrapperAPILib.ADIAccount acc in Common.accountMap.Values.ToList())
                {
                    if (!BrokerAccountList.Contains(acc.BrokerID + "," + acc.Account))
                    {
                        BrokerAccountList.Add(acc.BrokerID + "," + acc.Account);
                    }
                }
                foreach (TCTradeWrapperAPILib.ADIAccount acc in Common.accountGroupMap.Values.ToList())
                {
                    if (!BrokerAccountList.Contains(acc.BrokerID + "," + acc.Account))
                    {
                        BrokerAccountList.Add(acc.BrokerID + "," + acc.Account);
                    }
                }

                // The last argument is true here but false in the other GetAppGlobalPermanentData
                // calls in this class.
                var orderboxtype = I4Framework.Func.GetAppGlobalPermanentData("OrderBoxType", "0", true);
                var orderProdType = I4Framework.Func.GetAppCommonDefaultProperty("OrderManager_STK", "0").ToString();

                if (orderboxtype == "1" && orderProdType == "0" && isCheckOrderBoxType)
                {
                    FastOrderBox.FastOrderBoxMainWindow window = null;
                    // Type 0 opens a new order with the preferred quantity, type 1 works from the
                    // position size, type 2 and a positive type 3 use the covered quantity.
                    if (type == 0)
                    {
                        qty = TCoreAPI.Util.GetTradePreferenceSetting(pdata.Symbol).ORDER_QTY;
                        window = FastOrderBox.MutilControl.ShowOrderBox(pdata.Account, pdata.BrokerID, pdata.Symbol, qty);
                    }
                    else if (type == 1)
                    {
                        if (side == 0)
                        {
                            // A QtyString that does not parse becomes 0, so the window opens with
                            // quantity 0; a nonzero net position passes pdata.Qty whether it is
                            // long or short.
                            int qtyint = 0;
                            int.TryParse(pdata.QtyString, out qtyint);
                            if (qtyint > 0)
                            {
                                window = FastOrderBox.MutilControl.ShowOrderBox(pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty);
                            }
                            else if (qtyint < 0)
                            {
                                window = FastOrderBox.MutilControl.ShowOrderBox(pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty);
                            }
                            else
                            {
                                window = FastOrderBox.MutilControl.ShowOrderBox(pdata.Account, pdata.BrokerID, pdata.Symbol, 0);
                            }
                        }
                        else if (side == I4Framework.Define.SIDE.Buy)
                        {
                            // A Buy side prefills the long available quantity, and any other
                            // nonzero side prefills the short available quantity.
                            window = FastOrderBox.MutilControl.ShowOrderBox(pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable);
                        }
                        else
                        {
                            window = FastOrderBox.MutilControl.ShowOrderBox(pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable);
                        }
                    }
                    else if (type == 2)
                    {
                        // Type 2 always uses the covered quantity, whatever the side is.
                        window = FastOrderBox.MutilControl.ShowOrderBox(pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered);
                    }
                    else if (type == 3)
                    {
                        // Type 3 opens a window only for a positive net position; for zero or
                        // negative no window is created.
                        int qtyint = 0;
                        int.TryParse(pdata.QtyString, out qtyint);
                        if (qtyint != 0 && qtyint > 0)
                        {
                            window = FastOrderBox.MutilControl.ShowOrderBox(pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered);
                        }
                    }
                    // The fast window is shown in the taskbar and can only be minimized, not
                    // resized.
                    window.ShowInTaskbar = true;
                    window.ResizeMode = ResizeMode.CanMinimize;
                    CommonControl.MainControl.IsDoubleClickToMaximize = true;
                    // The key joins the symbol and the window's hash code, so several windows for
                    // one symbol can be open at once; OrderWin_Closed removes the entry when the
                    // window closes.
                    Common.dict_orderWin[pdata.Symbol + "," + window.GetHashCode()] = window;
                    window.Closed += new EventHandler(OrderWin_Closed);
                }
                else
                {
                    // In the standard order box the first argument repeats the mode: 0 for type 0,
                    // 1 for type 1, 2 for type 2 and type 3.
                    if (type == 0)
                    {
                        qty = TCoreAPI.Util.GetTradePreferenceSetting(pdata.Symbol).ORDER_QTY;
                        if (side == 0)
                        {
                            NewOrderBox.MutilControl.ShowOrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, qty, side, "", BrokerAccountList, 0, 0);
                        }
                        else if (side == I4Framework.Define.SIDE.Buy)
                        {
                            NewOrderBox.MutilControl.ShowOrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, qty, side, "", BrokerAccountList, 0, 0);
                        }
                        else
                        {
                            NewOrderBox.MutilControl.ShowOrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, qty, side, "", BrokerAccountList, 0, 0);
                        }
                    }
                    else if (type == 1)
                    {
                        // For side 0 the side argument is chosen from the net position: a positive
                        // QtyString passes side 2 with pdata.Qty, a negative one passes side 1
                        // with pdata.Qty, and zero or unparsable text passes side 1 with quantity
                        // 1. For example "3" gives side 2.
                        if (side == 0)
                        {
                            int qtyint = 0;
                            int.TryParse(pdata.QtyString, out qtyint);
                            if (qtyint > 0)
                            {
                                NewOrderBox.MutilControl.ShowOrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, 2, "", BrokerAccountList, 0, 0);
                            }
                            else if (qtyint < 0)
                            {
                                NewOrderBox.MutilControl.ShowOrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, 1, "", BrokerAccountList, 0, 0);
                            }
                            else
                            {
                                // A flat or unparsable position falls back to a one-lot order with
                                // side 1.
                                NewOrderBox.MutilControl.ShowOrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, 1, 1, "", BrokerAccountList, 0, 0);
                            }
                        }
                        else if (side == I4Framework.Define.SIDE.Buy)
                        {
                            NewOrderBox.MutilControl.ShowOrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", BrokerAccountList, 0, 0);
                        }
                        else
                        {
                            NewOrderBox.MutilControl.ShowOrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", BrokerAccountList, 0, 0);
                        }
                    }
                    else if (type == 2)
                    {
                        // Both branches make the same call, so the covered quantity and the given
                        // side are passed whatever the side is.
                        if (side == I4Framework.Define.SIDE.Buy)
                        {
                            NewOrderBox.MutilControl.ShowOrderBox(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", BrokerAccountList, 0, 0);
                        }
                        else
                        {
                            NewOrderBox.MutilControl.ShowOrderBox(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", BrokerAccountList, 0, 0);
                        }
                    }
                    else if (type == 3)
                    {
                        // As in the fast path, type 3 opens the box in mode 2 only when the parsed
                        // net position is positive.
                        int qtyint = 0;
                        int.TryParse(pdata.QtyString, out qtyint);
                        if (qtyint != 0 && qtyint > 0)
                        {
                            NewOrderBox.MutilControl.ShowOrderBox(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", BrokerAccountList, 0, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes a closed fast order window from Common.dict_orderWin by searching for the entry
        /// whose value is that window; a window that was never registered leaves the dictionary
        /// unchanged.
        /// </summary>
        private void OrderWin_Closed(object sender, EventArgs e)
        {
            try
            {
                Window win = sender as Window;
                // Loops over a copy of the keys, so removing an entry inside the loop does not
                // change the collection being enumerated; it stops after the first match.
                foreach (string key in Common.dict_orderWin.Keys.ToList())
                {
                    if (Common.dict_orderWin[key] == win)
                    {
                        Common.dict_orderWin.Remove(key);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
