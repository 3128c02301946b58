/*
 * Resets and restores the column layouts of the view's total and subtotal grids, resets row height
 * and font size, applies a digit count to the shared position list, and routes framework reset
 * messages to these routines. A column layout comes from two comma-separated strings: one of
 * "1"/"0" visibility flags by column index, and one giving each column's display position. These
 * strings are read from UserSetting.ini under the Session section or from the app-wide common
 * properties, and resets use the common defaults. Every grid routine detaches its grid's
 * ColumnDisplayIndexChanged handler before moving columns and reattaches it afterwards.
 * OnFrameworkMessageEx picks the routine by the Group string and, for the reset groups, then calls
 * setting_win.SetColumnSetting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using TCoreAPI;

namespace PositionTracker.Views
{
    public partial class PositionTrackerView : UserControl, INotifyPropertyChanged, IMasterWidget
    {
        /// <summary>
        /// Puts TotalGrid back to the app-wide default visibility and column order, unless the
        /// user's stored strings already match those defaults. The user strings come from
        /// UserSetting.ini first and fall back to the common property. They are only compared with
        /// the defaults; they are never applied.
        /// </summary>
        private void RestoreTotalDefault()
        {
            // Moving columns below raises ColumnDisplayIndexChanged for each change. Detaching
            // keeps TotalGrid_ColumnDisplayIndexChanged from reacting to these moves until the
            // whole layout is in place.
            TotalGrid.ColumnDisplayIndexChanged -= TotalGrid_ColumnDisplayIndexChanged;
            try
            {
                string defaultTotalColumn_Visiible = Func.GetAppCommonDefaultProperty("PositionTracker_TotalColumnVisible", "").ToString();
                string path = Prop.AppRootPath + "UserSetting.ini";
                // An empty ini value means the user has no saved flags, so the common
                // (non-default) property is used for the comparison instead.
                string userTotalColumnVisiible = Util.ReadString(Session, "PositionTracker_TotalColumnVisible", "", path, "utf-8");
                if (Utility.IsNullOrEmpty(userTotalColumnVisiible))
                {
                    userTotalColumnVisiible = Func.GetAppCommonProperty("PositionTracker_TotalColumnVisible", "").ToString();
                }
                string userTotalColumnIndex = Util.ReadString(Session, "PositionTracker_TotalColumnIndex", "", path, "utf-8");
                if (Utility.IsNullOrEmpty(userTotalColumnIndex))
                {
                    userTotalColumnIndex = Func.GetAppCommonProperty("PositionTracker_TotalColumnIndex", "").ToString();
                }

                // When the user's visibility and order strings already equal the defaults, nothing
                // is touched and nothing is saved. The handler must be reattached here because this
                // return skips the reattach at the end of the method.
                if (userTotalColumnVisiible == defaultTotalColumn_Visiible && userTotalColumnIndex == Func.GetAppCommonDefaultProperty("PositionTracker_TotalColumnIndex", "").ToString())
                {
                    TotalGrid.ColumnDisplayIndexChanged += TotalGrid_ColumnDisplayIndexChanged;
                    return;
                }
                // When default flags exist, each column is shown only if its flag is exactly "1".
                // When the default is empty, every column is shown and the order is left alone.
                if (!string.IsNullOrEmpty(defaultTotalColumn_Visiible))
                {
                    List<string> visibleList = defaultTotalColumn_Visiible.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Missing flags are padded with "0", so columns beyond the default list are
                    // hidden. Example: flags "1,0" with four columns become 1,0,0,0.
                    while (visibleList.Count < TotalGrid.Columns.Count)
                    {
                        visibleList.Add("0");
                    }
                    for (int i = 0; i < TotalGrid.Columns.Count; i++)
                    {
                        var column = TotalGrid.Columns[i];
                        bool isVisible = visibleList.Count > i && visibleList[i] == "1";
                        // Text and template columns are set directly. Any other column type gets
                        // Visibility through reflection, and failures are ignored so one column
                        // cannot stop the rest.
                        var dgTextColumn = column as DataGridTextColumn;
                        if (dgTextColumn != null)
                        {
                            dgTextColumn.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else
                        {
                            var dgCheckColumn = column as DataGridTemplateColumn;
                            if (dgCheckColumn != null)
                            {
                                dgCheckColumn.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                            }
                            else
                            {
                                try
                                {
                                    var visProp = column.GetType().GetProperty("Visibility");
                                    if (visProp != null)
                                    {
                                        visProp.SetValue(column, isVisible ? Visibility.Visible : Visibility.Collapsed);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    // Entry j of the order string is the display position for column j. It is read
                    // again from the default property, not from the user value compared above.
                    string columnIndexStr = Func.GetAppCommonDefaultProperty("PositionTracker_TotalColumnIndex", "").ToString();
                    if (!string.IsNullOrEmpty(columnIndexStr))
                    {
                        string[] parts = columnIndexStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        int maxIndex = Math.Max(parts.Length, TotalGrid.Columns.Count);
                        // indexMapping inverts that list: slot p holds the index of the column
                        // that belongs at position p, or -1 when none does. A repeated position
                        // keeps the last column, and unparsable or out-of-range entries are
                        // skipped. Example: "2,0,1" gives the mapping [1,2,0].
                        int[] indexMapping = Enumerable.Repeat(-1, maxIndex).ToArray();
                        for (int j = 0; j < parts.Length; j++)
                        {
                            int colPos;
                            if (int.TryParse(parts[j], out colPos) && colPos >= 0 && colPos < maxIndex)
                            {
                                indexMapping[colPos] = j;
                            }
                        }
                        // Positions are filled in ascending order. Setting DisplayIndex to p
                        // shifts only the columns at p or later, so columns already placed at
                        // lower positions stay put. With the mapping [1,2,0], column 1 goes to 0,
                        // column 2 to 1 and column 0 to 2.
                        for (int desiredPos = 0; desiredPos < maxIndex; desiredPos++)
                        {
                            int sourceIndex = indexMapping[desiredPos];
                            if (sourceIndex >= 0 && sourceIndex < TotalGrid.Columns.Count)
                            {
                                // If the grid rejects a position, such as one at or past the
                                // column count, the throw is swallowed and the remaining columns
                                // are still placed.
                                try
                                {
                                    TotalGrid.Columns[sourceIndex].DisplayIndex = desiredPos;
                                    // TotalGrid_total gets the same move by column index so it
                                    // stays aligned with TotalGrid, as long as it has that many
                                    // columns.
                                    if (TotalGrid_total.Columns.Count > sourceIndex) TotalGrid_total.Columns[sourceIndex].DisplayIndex = desiredPos;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (DataGridColumn column in TotalGrid.Columns)
                    {
                        var dgTextColumn = column as DataGridTextColumn;
                        if (dgTextColumn != null)
                        {
                            dgTextColumn.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            var dgCheckColumn = column as DataGridTemplateColumn;
                            if (dgCheckColumn != null)
                            {
                                dgCheckColumn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                try
                                {
                                    var visProp = column.GetType().GetProperty("Visibility");
                                    if (visProp != null)
                                    {
                                        visProp.SetValue(column, Visibility.Visible);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                // Saving runs only on this path. The early return and any thrown exception both
                // skip it.
                SaveTColumnSetting();
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, and control falls through to reattach
                // the handler.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            TotalGrid.ColumnDisplayIndexChanged += TotalGrid_ColumnDisplayIndexChanged;
        }

        /// <summary>
        /// Applies the user's saved subtotal layout to SubtotalGrid. Visibility comes from the
        /// header-keyed setting if one is stored, otherwise from a positional flag list; the order
        /// comes from a position list. Unlike the two default-restore routines, this one does not
        /// save afterwards.
        /// </summary>
        private void RestoreSubTColumnSetting()
        {
            SubtotalGrid.ColumnDisplayIndexChanged -= SubtotalGrid_ColumnDisplayIndexChanged;
            try
            {
                string path = Prop.AppRootPath + "UserSetting.ini";
                // The header-keyed form looks like "Header:True,Other:False", one entry per column
                // header.
                string userSubTotalColumnSetting = Util.ReadString(Session, "PositionTracker_UserSubTotalColumnSetting", "", path, "utf-8", 4096);
                string defaultSubTotalColumnVisiible = "";
                if (string.IsNullOrEmpty(userSubTotalColumnSetting))
                {
                    // 僅在沒有使用者設定時才需要讀取預設值
                    defaultSubTotalColumnVisiible = Util.ReadString(Session, "PositionTracker_SubTotalColumnVisible", "", path, "utf-8");
                    // The flags fall back from the ini to the common subtotal property and then to
                    // the common total property, so the subtotal grid can inherit the total grid's
                    // flags.
                    if (Utility.IsNullOrEmpty(defaultSubTotalColumnVisiible))
                    {
                        defaultSubTotalColumnVisiible = Func.GetAppCommonProperty("PositionTracker_SubTotalColumnVisible", "").ToString();
                    }
                    if (Utility.IsNullOrEmpty(defaultSubTotalColumnVisiible))
                    {
                        defaultSubTotalColumnVisiible = Func.GetAppCommonProperty("PositionTracker_TotalColumnVisible", "").ToString();
                    }
                }

                string defaultSubTColumn_Index = Util.ReadString(Session, "PositionTracker_SubTotalColumnIndex", "", path, "utf-8");
                // The order string follows the same three-step fallback and ends at the total
                // grid's order.
                if (Utility.IsNullOrEmpty(defaultSubTColumn_Index))
                {
                    defaultSubTColumn_Index = Func.GetAppCommonProperty("PositionTracker_SubTotalColumnIndex", "").ToString();
                }
                if (Utility.IsNullOrEmpty(defaultSubTColumn_Index))
                {
                    defaultSubTColumn_Index = Func.GetAppCommonProperty("PositionTracker_TotalColumnIndex", "").ToString();
                }

                // 優先使用「欄位+顯示」設定
                if (!string.IsNullOrEmpty(userSubTotalColumnSetting))
                {
                    // Each entry splits at its first colon only, and entries without a colon are
                    // ignored. A value counts as shown only when it is exactly "True", and a
                    // repeated header keeps its last value.
                    string[] parts = userSubTotalColumnSetting.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var visibilityDict = new Dictionary<string, bool>();
                    foreach (var p in parts)
                    {
                        string[] kv = p.Split(new char[] { ':' }, 2);
                        if (kv.Length == 2)
                        {
                            visibilityDict[kv[0]] = (kv[1] == "True");
                        }
                    }
                    // 對每個欄位設定顯示狀態
                    for (int i = 0; i < SubtotalGrid.Columns.Count; i++)
                    {
                        var column = SubtotalGrid.Columns[i];
                        string colHeader = "";
                        var dgTextColumn = column as DataGridTextColumn;
                        if (dgTextColumn != null)
                        {
                            colHeader = dgTextColumn.Header?.ToString() ?? "";
                        }
                        else
                        {
                            var dgTemplateColumn = column as DataGridTemplateColumn;
                            if (dgTemplateColumn != null)
                            {
                                colHeader = dgTemplateColumn.Header?.ToString() ?? "";
                            }
                        }
                        // A column with no header text is keyed by the text of resource Quote.k19
                        // (fallback "K-Bar"), so that column can still carry a saved state.
                        if (string.IsNullOrEmpty(colHeader))
                        {
                            colHeader = Func.GetResource("Quote.k19", "K-Bar").ToString();
                        }
                        bool isShown;
                        // Columns whose header is not in the setting keep their current
                        // visibility. Only text and template columns are changed here.
                        if (!string.IsNullOrEmpty(colHeader) && visibilityDict.TryGetValue(colHeader, out isShown))
                        {
                            if (column is DataGridTextColumn)
                            {
                                ((DataGridTextColumn)column).Visibility = isShown ? Visibility.Visible : Visibility.Collapsed;
                            }
                            else if (column is DataGridTemplateColumn)
                            {
                                ((DataGridTemplateColumn)column).Visibility = isShown ? Visibility.Visible : Visibility.Collapsed;
                            }
                        }
                    }
                }
                else
                {
                    // 讀取舊格式「顯示」預設或使用者設定並套用
                    if (!string.IsNullOrEmpty(defaultSubTotalColumnVisiible))
                    {
                        // In the positional flag list, missing trailing flags are padded with "0"
                        // so extra columns are hidden, and only "1" shows a column.
                        List<string> visibleList = defaultSubTotalColumnVisiible.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        if (visibleList.Count < SubtotalGrid.Columns.Count)
                        {
                            for (int i = visibleList.Count; i < SubtotalGrid.Columns.Count; i++)
                            {
                                visibleList.Add("0");
                            }
                        }
                        for (int i = 0; i < SubtotalGrid.Columns.Count; i++)
                        {
                            var column = SubtotalGrid.Columns[i];
                            bool isVisible = visibleList.Count > i && visibleList[i] == "1";
                            var dgTextColumn = column as DataGridTextColumn;
                            if (dgTextColumn != null)
                            {
                                dgTextColumn.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                            }
                            else
                            {
                                var dgCheckColumn = column as DataGridTemplateColumn;
                                if (dgCheckColumn != null)
                                {
                                    dgCheckColumn.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                                }
                                else
                                {
                                    try
                                    {
                                        var visProp = column.GetType().GetProperty("Visibility");
                                        if (visProp != null)
                                        {
                                            visProp.SetValue(column, isVisible ? Visibility.Visible : Visibility.Collapsed);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }

                // The order is applied with the same inverse mapping and ascending placement as in
                // RestoreTotalDefault, but to SubtotalGrid only. Example: "1,0" with two columns
                // puts column 1 first.
                if (!string.IsNullOrEmpty(defaultSubTColumn_Index))
                {
                    string[] parts = defaultSubTColumn_Index.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int maxIndex = Math.Max(parts.Length, SubtotalGrid.Columns.Count);
                    int[] indexMapping = Enumerable.Repeat(-1, maxIndex).ToArray();
                    for (int i = 0; i < parts.Length; i++)
                    {
                        int colPos;
                        if (int.TryParse(parts[i], out colPos) && colPos >= 0 && colPos < maxIndex)
                        {
                            indexMapping[colPos] = i;
                        }
                    }
                    for (int desiredPos = 0; desiredPos < maxIndex; desiredPos++)
                    {
                        int sourceIndex = indexMapping[desiredPos];
                        if (sourceIndex >= 0 && sourceIndex < SubtotalGrid.Columns.Count)
                        {
                            try
                            {
                                SubtotalGrid.Columns[sourceIndex].DisplayIndex = desiredPos;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Control always reaches this line, so the handler is reattached whether or not an
            // exception was logged.
            SubtotalGrid.ColumnDisplayIndexChanged += SubtotalGrid_ColumnDisplayIndexChanged;
        }

        /// <summary>
        /// Restores SubtotalGrid to the default visibility and order, then saves. Visibility
        /// changes only when the user's flags differ from the defaults, but the order is always
        /// reapplied. RestoreTotalDefault, by contrast, skips both when nothing differs.
        /// </summary>
        private void RestoreSubTotalDefault()
        {
            SubtotalGrid.ColumnDisplayIndexChanged -= SubtotalGrid_ColumnDisplayIndexChanged;
            try
            {
                string defaultSubTotalColumn_Visiible = Func.GetAppCommonDefaultProperty("PositionTracker_SubTotalColumnVisible", "").ToString();
                if (Utility.IsNullOrEmpty(defaultSubTotalColumn_Visiible))
                {
                    // When the subtotal default flags are empty, the total grid's default flags
                    // are used.
                    defaultSubTotalColumn_Visiible = Func.GetAppCommonDefaultProperty("PositionTracker_TotalColumnVisible", "").ToString();
                }

                string path = Prop.AppRootPath + "UserSetting.ini";
                string usersubTotalColumnVisiible = Util.ReadString(Session, "PositionTracker_SubTotalColumnVisible", "", path, "utf-8");
                if (Utility.IsNullOrEmpty(usersubTotalColumnVisiible))
                {
                    usersubTotalColumnVisiible = Func.GetAppCommonProperty("PositionTracker_SubTotalColumnVisible", "").ToString();
                }

                // When the flags are equal, visibility is left as it is, and the empty branch
                // falls through to the order step.
                if (usersubTotalColumnVisiible == defaultSubTotalColumn_Visiible)
                {
                    // 繼續檢查欄位順序
                }
                else
                {
                    if (defaultSubTotalColumn_Visiible != "")
                    {
                        // 根據是否有預設值來設定可見性
                        string[] sliceVisible = defaultSubTotalColumn_Visiible.Split(',');
                        var listVisible = new List<string>(sliceVisible);

                        if (listVisible.Count < SubtotalGrid.Columns.Count)
                        {
                            for (int k = 1; k <= SubtotalGrid.Columns.Count - sliceVisible.Length; k++)
                            {
                                listVisible.Add("0");
                            }
                        }

                        // 逐一設定欄位可見性
                        foreach (DataGridColumn column in SubtotalGrid.Columns)
                        {
                            // A text column is hidden only on an exact "0"; any other flag, even
                            // an empty one, shows it. Text columns with a null Header are skipped.
                            // Other columns are shown only on an exact "1".
                            if (column is DataGridTextColumn)
                            {
                                var dgColumn = (DataGridTextColumn)column;
                                if (dgColumn.Header != null)
                                {
                                    int index = SubtotalGrid.Columns.IndexOf(dgColumn);
                                    if (listVisible.Count > index)
                                    {
                                        if (listVisible[index] == "0")
                                        {
                                            dgColumn.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            dgColumn.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                int index = SubtotalGrid.Columns.IndexOf(column);
                                if (index >= 0 && index < listVisible.Count)
                                {
                                    bool shouldBeVisible = listVisible[index] == "1";
                                    try
                                    {
                                        column.Visibility = shouldBeVisible ? Visibility.Visible : Visibility.Collapsed;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no default flags, every column is shown.
                        foreach (DataGridColumn column in SubtotalGrid.Columns)
                        {
                            if (column is DataGridTextColumn)
                            {
                                ((DataGridTextColumn)column).Visibility = Visibility.Visible;
                            }
                            else
                            {
                                try
                                {
                                    column.Visibility = Visibility.Visible;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }

                string defaultSubTColumn_Index = Func.GetAppCommonDefaultProperty("PositionTracker_SubTotalColumnIndex", "").ToString();
                // With no default order, an identity order is built so the declaration order comes
                // back: four columns give "0,1,2,3".
                if (string.IsNullOrEmpty(defaultSubTColumn_Index) && SubtotalGrid.Columns.Count > 0)
                {
                    defaultSubTColumn_Index = string.Join(",", Enumerable.Range(0, SubtotalGrid.Columns.Count).Select(i => i.ToString()));
                }
                // 設定欄位位置
                if (!string.IsNullOrEmpty(defaultSubTColumn_Index))
                {
                    // This uses the same inverse mapping and ascending placement as
                    // RestoreTotalDefault, and rejected positions are swallowed.
                    string[] parts = defaultSubTColumn_Index.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int maxIndex = Math.Max(parts.Length, SubtotalGrid.Columns.Count);
                    int[] indexMapping = Enumerable.Repeat(-1, maxIndex).ToArray();
                    for (int i = 0; i < parts.Length; i++)
                    {
                        int colPos;
                        if (int.TryParse(parts[i], out colPos) && colPos >= 0 && colPos < maxIndex)
                        {
                            indexMapping[colPos] = i;
                        }
                    }
                    for (int desiredPos = 0; desiredPos < maxIndex; desiredPos++)
                    {
                        int sourceIndex = indexMapping[desiredPos];
                        if (sourceIndex >= 0 && sourceIndex < SubtotalGrid.Columns.Count)
                        {
                            try
                            {
                                SubtotalGrid.Columns[sourceIndex].DisplayIndex = desiredPos;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // Saving runs after both visibility and order are applied, and is skipped only
                // when an exception is thrown.
                SaveSubTColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            SubtotalGrid.ColumnDisplayIndexChanged += SubtotalGrid_ColumnDisplayIndexChanged;
        }

        /// <summary>
        /// Sets RowHeight and FrontSize from the default properties, whose lookups fall back to
        /// "30" and "14". The rowHeight variable is reused for the font size.
        /// </summary>
        private void ResetToDefaultSize()
        {
            string defRowHeight = Func.GetAppCommonDefaultProperty("PositionTracker_RowHeight", "30").ToString();
            string defFontSize = Func.GetAppCommonDefaultProperty("PositionTracker_Fontsize", "14").ToString();

            int rowHeight = 30;
            int.TryParse(defRowHeight, out rowHeight);
            this.RowHeight = rowHeight;
            rowHeight = 14;
            int.TryParse(defFontSize, out rowHeight);
            this.FrontSize = rowHeight;
        }

        /// <summary>
        /// Stores the digit count in Common.ShowDigitLength, then calls SetAvgDigit on every
        /// position, so each call runs after the new count is set. A non-numeric or null strDigit
        /// throws before anything changes and is only logged.
        /// </summary>
        private void RestoreDigit(string strDigit)
        {
            try
            {
                Common.ShowDigitLength = Convert.ToInt32(strDigit.ToString());
                // Holding the lock on positionDataList keeps other code that locks the same list
                // from changing it during the loop.
                lock (Common.positionDataList)
                {
                    foreach (PositionData p in Common.positionDataList)
                    {
                        p.SetAvgDigit();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles framework messages by their Group string. A Group that is not a string becomes
        /// null and matches no branch.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string path = Prop.AppRootPath + "UserSetting.ini";
                var grp = Group as string;
                if (grp == "PositionTracker_ResetToDefault")
                {
                    // Each grid reset restores the grid, then calls setting_win.SetColumnSetting,
                    // then writes null to that grid's user column setting key in UserSetting.ini.
                    // For the total and subtotal grids, this write comes after the restore routine
                    // has already saved.
                    RestoreDetailDefault();
                    setting_win.SetColumnSetting();
                    Util.WriteString(Session, "PositionTracker_UserDetailColumnSetting", null, path, "utf-8");
                }
                else if (grp == "PositionTracker_ResetToTotalDefault")
                {
                    RestoreTotalDefault();
                    setting_win.SetColumnSetting();
                    Util.WriteString(Session, "PositionTracker_UserTotalColumnSetting", null, path, "utf-8");
                }
                else if (grp == "PositionTracker_ResetToSubTotalDefault")
                {
                    RestoreSubTotalDefault();
                    setting_win.SetColumnSetting();
                    Util.WriteString(Session, "PositionTracker_UserSubTotalColumnSetting", null, path, "utf-8");
                }
                else if (grp == "PositionTracker_ResetToMonthDefault")
                {
                    // The month reset clears no ini key.
                    RestoreMonthDefault();
                    setting_win.SetColumnSetting();
                }
                else if (grp == "PositionTracker_SymbolInfoUpdate")
                {
                    PositionTrackerModule.WriteLog("SymbolInfoService_SymbolInfoUpdate:2");

                    // A pending setting string is applied when this update message arrives, then
                    // cleared so later updates do not apply it again.
                    if (!string.IsNullOrEmpty(_settingString))
                    {
                        SetSettingString(_settingString);
                        _settingString = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // The line number of the exception's first stack frame is added to the log. It is
                // 0 when no line information is available.
                var trace = new StackTrace(ex, true);
                var frame = trace.GetFrame(0); // 取得第一層的方法呼叫
                var lineNumber = frame.GetFileLineNumber();
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "  " + lineNumber + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
