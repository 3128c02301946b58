/*
 * Saves and restores the column layout of the position grids, meaning which columns are visible
 * and in what display order. The layout is kept as comma-separated lists in UserSetting.ini under
 * the application root, keyed per grid and written and read through TCoreAPI.Util with the current
 * Session. Save methods write one entry per column in Columns order. Restore methods read the ini
 * value first, fall back to Func.GetAppCommonProperty when it is empty, then apply visibility and
 * after that order. Order strings hold each column's DisplayIndex and are inverted before use, so
 * columns can be placed from display slot 0 upward; the detail and total restores detach their
 * ColumnDisplayIndexChanged handler while doing so.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TCoreAPI;
using Point = System.Windows.Point;

namespace PositionTracker.Views
{
    /// <summary>
    /// PositionTrackerView.xaml 的互動邏輯
    /// </summary>
    public partial class PositionTrackerView : UserControl, IMasterWidget
    {
        /// <summary>
        /// Walks DetailGrid.Columns in collection order and records, for each text or template
        /// column, 1 when it is Visible and 0 otherwise (Hidden and Collapsed both give 0), plus
        /// its current DisplayIndex. Columns of any other type add no entry, so with such a column
        /// present the list positions no longer match Columns positions. Example: three columns
        /// with the first collapsed and the order reversed save as "0,1,1" and "2,1,0".
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> visibleList = new List<int>();
                List<int> indexList = new List<int>();
                foreach (var column in DetailGrid.Columns)
                {
                    if (column is DataGridTextColumn textColumn)
                    {
                        visibleList.Add(textColumn.Visibility == Visibility.Visible ? 1 : 0);
                        indexList.Add(textColumn.DisplayIndex);
                    }
                    else if (column is DataGridTemplateColumn templateColumn)
                    {
                        visibleList.Add(templateColumn.Visibility == Visibility.Visible ? 1 : 0);
                        indexList.Add(templateColumn.DisplayIndex);
                    }
                }

                // Both lists go to the same file. RestoreColumnSetting and RestoreDetailDefault
                // read them back as positional lists matched against Columns by index.
                string sIniPath = Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString(Session, "PositionTracker_DetailColumnVisible", string.Join(",", visibleList.ToArray()), sIniPath, "utf-8");
                TCoreAPI.Util.WriteString(Session, "PositionTracker_DetailColumnIndex", string.Join(",", indexList.ToArray()), sIniPath, "utf-8");
            }
            catch (Exception es)
            {
                // Failures are only logged. Because the two writes run in sequence, the visibility
                // key may already be written when the index write fails.
                Func.SystemLogger(LogStatus.Error, this, new string[] { es.Message + Environment.NewLine + es.StackTrace });
            }
        }
        /// <summary>
        /// Same format as SaveColumnSetting but for TotalGrid. A column that is neither text nor
        /// template still gets a placeholder entry (visible 1, index 0), so both lists always have
        /// exactly one value per column and stay aligned with Columns positions.
        /// </summary>
        private void SaveTColumnSetting()
        {
            try
            {
                List<int> visibleList = new List<int>();
                List<int> indexList = new List<int>();
                foreach (var column in TotalGrid.Columns)
                {
                    if (column is DataGridTextColumn textColumn)
                    {
                        visibleList.Add(textColumn.Visibility == Visibility.Visible ? 1 : 0);
                        indexList.Add(textColumn.DisplayIndex);
                    }
                    else if (column is DataGridTemplateColumn templateColumn)
                    {
                        visibleList.Add(templateColumn.Visibility == Visibility.Visible ? 1 : 0);
                        indexList.Add(templateColumn.DisplayIndex);
                    }
                    else
                    {
                        visibleList.Add(1);
                        indexList.Add(0);
                    }
                }

                string sIniPath = Prop.AppRootPath + "UserSetting.ini";
                // RestoreTColumnSetting reads these two keys back, with Func.GetAppCommonProperty
                // as the fallback when they are empty.
                TCoreAPI.Util.WriteString(Session, "PositionTracker_TotalColumnVisible", string.Join(",", visibleList.ToArray()), sIniPath, "utf-8");
                TCoreAPI.Util.WriteString(Session, "PositionTracker_TotalColumnIndex", string.Join(",", indexList.ToArray()), sIniPath, "utf-8");
            }
            catch (Exception es)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { es.Message + Environment.NewLine + es.StackTrace });
            }
        }

        /// <summary>
        /// Same as SaveTColumnSetting, including the 1/0 placeholder for other column types, but
        /// for SubtotalGrid and under the SubTotal keys.
        /// </summary>
        private void SaveSubTColumnSetting()
        {
            try
            {
                List<int> visibleList = new List<int>();
                List<int> indexList = new List<int>();
                foreach (var column in SubtotalGrid.Columns)
                {
                    if (column is DataGridTextColumn textColumn)
                    {
                        visibleList.Add(textColumn.Visibility == Visibility.Visible ? 1 : 0);
                        indexList.Add(textColumn.DisplayIndex);
                    }
                    else if (column is DataGridTemplateColumn templateColumn)
                    {
                        visibleList.Add(templateColumn.Visibility == Visibility.Visible ? 1 : 0);
                        indexList.Add(templateColumn.DisplayIndex);
                    }
                    else
                    {
                        visibleList.Add(1);
                        indexList.Add(0);
                    }
                }

                string sIniPath = Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString(Session, "PositionTracker_SubTotalColumnVisible", string.Join(",", visibleList.ToArray()), sIniPath, "utf-8");
                TCoreAPI.Util.WriteString(Session, "PositionTracker_SubTotalColumnIndex", string.Join(",", indexList.ToArray()), sIniPath, "utf-8");
            }
            catch (Exception es)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { es.Message + Environment.NewLine + es.StackTrace });
            }
        }

        /// <summary>
        /// Same as SaveColumnSetting but for MonthGrid. Non-text, non-template columns are skipped,
        /// so they get no entry. RestoreMColumnSetting reads the result.
        /// </summary>
        private void SaveMColumnSetting()
        {
            try
            {
                List<int> visibleList = new List<int>();
                List<int> indexList = new List<int>();
                foreach (var column in MonthGrid.Columns)
                {
                    if (column is DataGridTextColumn textColumn)
                    {
                        visibleList.Add(textColumn.Visibility == Visibility.Visible ? 1 : 0);
                        indexList.Add(textColumn.DisplayIndex);
                    }
                    else if (column is DataGridTemplateColumn templateColumn)
                    {
                        visibleList.Add(templateColumn.Visibility == Visibility.Visible ? 1 : 0);
                        indexList.Add(templateColumn.DisplayIndex);
                    }
                }

                string sIniPath = Prop.AppRootPath + "UserSetting.ini";
                TCoreAPI.Util.WriteString(Session, "PositionTracker_MonthColumnVisible", string.Join(",", visibleList.ToArray()), sIniPath, "utf-8");
                TCoreAPI.Util.WriteString(Session, "PositionTracker_MonthColumnIndex", string.Join(",", indexList.ToArray()), sIniPath, "utf-8");
            }
            catch (Exception es)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { es.Message + Environment.NewLine + es.StackTrace });
            }
        }

        /// <summary>
        /// Restores MonthGrid visibility and order from the Month keys, with the application-wide
        /// property as fallback. Only DataGridTextColumn visibility is changed, and hidden columns
        /// use Hidden rather than the Collapsed used by the detail and total restores.
        /// </summary>
        private void RestoreMColumnSetting()
        {
            try
            {
                string sIniPath = Prop.AppRootPath + "UserSetting.ini";
                string sVisibe = TCoreAPI.Util.ReadString(Session, "PositionTracker_MonthColumnVisible", "", sIniPath, "utf-8", 1024);
                // An empty ini value means nothing was saved for this user yet, so the
                // application-wide value is used instead.
                if (Utility.IsNullOrEmpty(sVisibe)) sVisibe = Func.GetAppCommonProperty("PositionTracker_MonthColumnVisible", "").ToString();
                string sIndex = TCoreAPI.Util.ReadString(Session, "PositionTracker_MonthColumnIndex", "", sIniPath, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(sIndex)) sIndex = Func.GetAppCommonProperty("PositionTracker_MonthColumnIndex", "").ToString();
                if (sVisibe != "")
                {
                    string[] visibleColumns = sVisibe.Split(',');
                    List<string> visibleCols = new List<string>(visibleColumns);
                    // The saved list can be shorter than the grid. Each missing column is hidden
                    // and gets an index token placing it after the saved ones. Example: 5 saved
                    // flags and 7 columns run i = 1..2, add "0","0" and append ",5,6" to sIndex.
                    if (visibleCols.Count < MonthGrid.Columns.Count)
                    {
                        for (int i = 1; i <= (MonthGrid.Columns.Count - visibleColumns.Length); i++)
                        {
                            visibleCols.Add("0");
                            sIndex = sIndex + "," + ((visibleColumns.Length - 1) + i).ToString();
                        }
                    }
                    // IndexOf gives the column's position in Columns, which is how the positional
                    // flags line up with columns. Template columns keep whatever visibility they
                    // already have.
                    foreach (DataGridColumn column in MonthGrid.Columns)
                    {
                        if (column is DataGridTextColumn textColumn)
                        {
                            // 獲取該欄位對應的 Indexer 值
                            int colIndex = MonthGrid.Columns.IndexOf(textColumn);
                            // Guards against a list that is still shorter than Columns; such
                            // columns are left unchanged.
                            if (visibleCols.Count > colIndex)
                            {
                                string sColVisible = visibleCols[colIndex];
                                // 根據條件來有條件顯示出欄
                                if (sColVisible == "0")
                                {
                                    textColumn.Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    textColumn.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (sIndex != "")
                {
                    // The saved tokens give each column's DisplayIndex by column position. This
                    // inverts them so indexes[displaySlot] = columnPosition. Example: "2,0,1"
                    // gives indexes[2]=0, indexes[0]=1, indexes[1]=2, so column 1 shows first,
                    // then column 2, then column 0.
                    string[] columnIndexer = sIndex.Split(',');
                    int[] indexes = Enumerable.Repeat(-1, columnIndexer.Length).ToArray();
                    for (int i = 0; i < columnIndexer.Length; i++)
                    {
                        // A token that falls outside the array is skipped. One that does not parse
                        // throws here, and the catch block below skips the rest of the restore.
                        int tos = int.Parse(columnIndexer[i]);
                        // When two tokens name the same slot, the later column wins. A slot no
                        // token names stays -1 and is skipped below.
                        if (tos >= 0 && tos < indexes.Length)
                        {
                            indexes[tos] = i;
                        }
                    }
                    // Slots are filled from 0 upward. Setting a DisplayIndex shifts the other
                    // columns between the old and new positions, but a column moved into slot i
                    // always comes from slot i or later, so slots below i that are already placed
                    // are never disturbed.
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        // Skips empty slots, slots at or beyond the column count, and positions
                        // that no longer exist in MonthGrid.
                        if (indexes[i] >= 0 && i < MonthGrid.Columns.Count && MonthGrid.Columns.Count > indexes[i])
                        {
                            MonthGrid.Columns[indexes[i]].DisplayIndex = i;
                        }
                    }
                }
                // Attached only after the reordering, so the DisplayIndex assignments above do not
                // reach the handler. It sits inside the try, so it is not attached when the
                // restore throws first.
                MonthGrid.ColumnDisplayIndexChanged += MonthGrid_ColumnDisplayIndexChanged;
            }
            catch (Exception es)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { es.Message + Environment.NewLine + es.StackTrace });
            }
        }
        /// <summary>
        /// Reapplies the default Month visibility from Func.GetAppCommonDefaultProperty, then
        /// saves. Column order is not changed here. There is no try/catch, so any exception reaches
        /// the caller.
        /// </summary>
        private void RestoreMonthDefault()
        {
            string sVisibe = Func.GetAppCommonDefaultProperty("PositionTracker_MonthColumnVisible", "").ToString();
            string sIniPath = Prop.AppRootPath + "UserSetting.ini";
            string sVisible = TCoreAPI.Util.ReadString(Session, "PositionTracker_MonthColumnVisible", "", sIniPath, "utf-8", 1024);
            if (Utility.IsNullOrEmpty(sVisible)) sVisible = Func.GetAppCommonProperty("PositionTracker_MonthColumnVisible", "").ToString();
            // When the current value (ini, else application-wide) already equals the default,
            // nothing is applied and nothing is saved.
            if (sVisible == sVisibe)
                return;
            if (sVisibe != "")
            {
                string[] visibleColumns = sVisibe.Split(',');
                List<string> visibleCols = new List<string>(visibleColumns);
                // Columns beyond the default list are padded with "0" and so are hidden. No index
                // tokens are appended here, unlike RestoreMColumnSetting.
                if (visibleCols.Count < MonthGrid.Columns.Count)
                {
                    for (int i = 1; i <= (MonthGrid.Columns.Count - visibleColumns.Length); i++)
                    {
                        visibleCols.Add("0");
                    }
                }
                // Only text columns are affected, by position in Columns; template columns keep
                // their visibility.
                foreach (DataGridColumn column in MonthGrid.Columns)
                {
                    if (column is DataGridTextColumn textColumn)
                    {
                        // 獲取該欄位對應的 IndexerValue
                        int colIndex = MonthGrid.Columns.IndexOf(textColumn);
                        if (visibleCols.Count > colIndex)
                        {
                            string sColVisible = visibleCols[colIndex];
                            // 根據條件來有條件顯示出欄
                            if (sColVisible == "0")
                            {
                                textColumn.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                textColumn.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            else
            {
                // 全部欄位都顯示
                foreach (DataGridColumn column in MonthGrid.Columns)
                {
                    // With an empty default every text column is shown; other column types are
                    // untouched.
                    if (column is DataGridTextColumn textColumn)
                    {
                        textColumn.Visibility = Visibility.Visible;
                    }
                }
            }
            // The save also writes each column's current DisplayIndex, so the stored order is
            // whatever order is on screen now.
            SaveMColumnSetting();
        }

        /// <summary>
        /// Restores DetailGrid visibility and order. Visibility comes from a header-keyed user
        /// entry when present, else from the positional ini list, else from the application-wide
        /// property; order comes from the ini index list or the application-wide one.
        /// </summary>
        private void RestoreColumnSetting()
        {
            // Detached so the reordering below does not reach the handler. It is reattached after
            // the try/catch, so it is restored even when this method fails.
            DetailGrid.ColumnDisplayIndexChanged -= DetailGrid_ColumnDisplayIndexChanged;
            try
            {
                string sIniPath = Prop.AppRootPath + "UserSetting.ini";
                // The header-keyed entry holds pairs such as "Header:True", and when it is present
                // the positional visibility list is not read at all.
                string sVisible = TCoreAPI.Util.ReadString(Session, "PositionTracker_UserDetailColumnSetting", "", sIniPath, "utf-8", 1024);
                string sVisibility = "";
                bool bFlag = false;
                // bFlag records that neither the header-keyed nor the positional ini value
                // existed, so the application-wide visibility was used; the deferred step at the
                // end depends on it.
                if (string.IsNullOrEmpty(sVisible))
                {
                    sVisibility = TCoreAPI.Util.ReadString(Session, "PositionTracker_DetailColumnVisible", "", sIniPath, "utf-8", 1024);
                    if (Utility.IsNullOrEmpty(sVisibility))
                    {
                        bFlag = true;
                        sVisibility = Func.GetAppCommonProperty("PositionTracker_DetailColumnVisible", "").ToString();
                    }
                }
                string sIndex = TCoreAPI.Util.ReadString(Session, "PositionTracker_DetailColumnIndex", "", sIniPath, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(sIndex)) sIndex = Func.GetAppCommonProperty("PositionTracker_DetailColumnIndex", "").ToString();

                if (!string.IsNullOrEmpty(sVisible))
                {
                    // Empty segments such as the one in "a:True,,b:False" are dropped.
                    string[] visiblePairs = sVisible.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var visibleDict = new Dictionary<string, bool>(StringComparer.Ordinal);
                    foreach (var pair in visiblePairs)
                    {
                        // Splitting at the first colon only keeps the rest of the pair as the
                        // value. "True" in any letter case means visible, and any other value
                        // means collapsed. A pair without a colon is ignored, and a repeated
                        // header keeps the last value.
                        var kv = pair.Split(new[] { ':' }, 2);
                        if (kv.Length == 2)
                        {
                            var key = kv[0];
                            var vis = kv[1].Equals("True", StringComparison.OrdinalIgnoreCase);
                            visibleDict[key] = vis;
                        }
                    }

                    foreach (var column in DetailGrid.Columns)
                    {
                        string header = string.Empty;
                        if (column is DataGridTextColumn textColumnHeader)
                        {
                            header = textColumnHeader.Header?.ToString() ?? string.Empty;
                        }
                        else if (column is DataGridTemplateColumn templateColumnHeader)
                        {
                            header = templateColumnHeader.Header?.ToString() ?? string.Empty;
                        }

                        // 根據不同的ResourceKey替換Header
                        if (string.IsNullOrEmpty(header))
                        {
                            string key19 = Func.GetResource("Quote.k19", "K-Bar").ToString();
                            header = string.IsNullOrEmpty(key19) ? header : key19;
                        }

                        // Columns whose header is not listed keep their current visibility.
                        if (!string.IsNullOrEmpty(header) && visibleDict.TryGetValue(header, out var visible))
                        {
                            if (column is DataGridTextColumn textColumn)
                            {
                                textColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            }
                            else if (column is DataGridTemplateColumn templateColumn)
                            {
                                templateColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(sVisibility))
                {
                    // Positional fallback. RemoveEmptyEntries drops empty tokens, which shifts
                    // every later flag one position left.
                    var visibleCols = new List<string>(sVisibility.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

                    // Columns beyond the saved list are padded with "0" and so are hidden.
                    if (visibleCols.Count < DetailGrid.Columns.Count)
                    {
                        for (int i = visibleCols.Count; i < DetailGrid.Columns.Count; i++)
                        {
                            visibleCols.Add("0"); 
                        }
                    }

                    for (int columnInsertIndex = 0; columnInsertIndex < DetailGrid.Columns.Count; columnInsertIndex++)
                    {
                        var column = DetailGrid.Columns[columnInsertIndex];

                        bool visible = true;
                        // Only an exact "0" hides a column; any other token, such as "1", leaves
                        // it visible.
                        if (visibleCols.Count > columnInsertIndex && visibleCols[columnInsertIndex] == "0")
                        {
                            visible = false;
                        }

                        if (column is DataGridTextColumn textColumn)
                        {
                            textColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else if (column is DataGridTemplateColumn templateColumn)
                        {
                            templateColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(sIndex))
                {
                    var tokens = sIndex.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // count covers both the token list and the grid. Example: 6 tokens and 4
                    // columns give count 6, so slots 4 and 5 can still be filled, and the
                    // DisplayIndex values they would assign are out of range for the grid.
                    int count = Math.Max(tokens.Length, DetailGrid.Columns.Count);
                    var order = Enumerable.Repeat(-1, count).ToArray();
                    for (int i = 0; i < tokens.Length; i++)
                    {
                        int tos;
                        // Tokens that do not parse or fall outside 0..count-1 are skipped, unlike
                        // RestoreMColumnSetting, which throws on a bad token.
                        if (int.TryParse(tokens[i], out tos) && tos >= 0 && tos < count)
                        {
                            order[tos] = i;
                        }
                    }

                    // Placement runs from slot 0 upward for the same reason as in
                    // RestoreMColumnSetting, so earlier placements stay put.
                    for (int insert = 0; insert < count; insert++)
                    {
                        int fromIndex = order[insert];
                        if (fromIndex >= 0 && fromIndex < DetailGrid.Columns.Count)
                        {
                            try
                            {
                                // WPF throws ArgumentOutOfRangeException when a DisplayIndex is at
                                // or beyond the column count. The per-column catch skips that
                                // column and carries on with the rest.
                                DetailGrid.Columns[fromIndex].DisplayIndex = insert;
                            }
                            catch { }
                        }
                    }
                }
                // Deferred at ContextIdle so it runs after the current work on the dispatcher.
                // When the application-wide visibility was used and m_PositionType is All,
                // col_RiskRate is shown regardless of the flags applied above.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        if (bFlag && m_PositionType == PositionType.All)
                        {
                            col_RiskRate.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception es)
                    {
                        Func.SystemLogger(LogStatus.Error, this, new string[] { es.Message + Environment.NewLine + es.StackTrace });
                    }
                }));

            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
            // Reattached whether or not the restore succeeded. The deferred step above may still
            // be pending at this point.
            DetailGrid.ColumnDisplayIndexChanged += DetailGrid_ColumnDisplayIndexChanged;
        }


        /// <summary>
        /// Resets DetailGrid to the application defaults and then calls SaveColumnSetting, which
        /// writes only the positional keys. If a header-keyed
        /// PositionTracker_UserDetailColumnSetting entry exists, RestoreColumnSetting still reads
        /// it before those keys.
        /// </summary>
        private void RestoreDetailDefault()
        {
            DetailGrid.ColumnDisplayIndexChanged -= DetailGrid_ColumnDisplayIndexChanged;
            try
            {
                string sVisibe = Func.GetAppCommonDefaultProperty("PositionTracker_DetailColumnVisible", "").ToString();
                string sIniPath = Prop.AppRootPath + "UserSetting.ini";
                string sVisible = TCoreAPI.Util.ReadString(Session, "PositionTracker_DetailColumnVisible", "", sIniPath, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(sVisible)) sVisible = Func.GetAppCommonProperty("PositionTracker_DetailColumnVisible", "").ToString();
                // Visibility is reapplied only when the current value (ini, else application-wide)
                // differs from the default, but the order below is reset either way.
                if (sVisible != sVisibe)
                {
                    if (!string.IsNullOrEmpty(sVisibe))
                    {
                        // Missing flags are padded with "0", and here only an exact "1" makes a
                        // column visible. This is stricter than RestoreColumnSetting, where
                        // anything but "0" is visible.
                        var visibleList = sVisibe.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        while (visibleList.Count < DetailGrid.Columns.Count) visibleList.Add("0");

                        for (int i = 0; i < DetailGrid.Columns.Count; i++)
                        {
                            var column = DetailGrid.Columns[i];
                            bool visible = visibleList.Count > i && visibleList[i] == "1";

                            if (column is DataGridTextColumn textColumn)
                            {
                                textColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            }
                            else if (column is DataGridTemplateColumn templateColumn)
                            {
                                templateColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            }
                            else
                            {
                                // 保底：嘗試設定如果有 Visibility 屬性
                                try
                                {
                                    // For other column types, any public Visibility property found
                                    // by reflection is set; any exception from that is ignored.
                                    var prop = column.GetType().GetProperty("Visibility");
                                    prop?.SetValue(column, visible ? Visibility.Visible : Visibility.Collapsed);
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {
                        // 全部顯示
                        foreach (var column in DetailGrid.Columns)
                        {
                            if (column is DataGridTextColumn textColumn)
                            {
                                textColumn.Visibility = Visibility.Visible;
                            }
                            else if (column is DataGridTemplateColumn templateColumn)
                            {
                                templateColumn.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                try
                                {
                                    var prop = column.GetType().GetProperty("Visibility");
                                    prop?.SetValue(column, Visibility.Visible);
                                }
                                catch { }
                            }
                        }
                    }
                }

                // 還原欄位順序
                string sIndexerValue = Func.GetAppCommonDefaultProperty("PositionTracker_DetailColumnIndex", "").ToString();
                // Default order uses the same inversion and upward placement as
                // RestoreColumnSetting. Example: "1,0" puts column 1 first and column 0 second.
                if (!string.IsNullOrEmpty(sIndexerValue))
                {
                    var tokens = sIndexerValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int count = Math.Max(tokens.Length, DetailGrid.Columns.Count);
                    var order = Enumerable.Repeat(-1, count).ToArray();
                    for (int i = 0; i < tokens.Length; i++)
                    {
                        int tos;
                        if (int.TryParse(tokens[i], out tos) && tos >= 0 && tos < count)
                        {
                            order[tos] = i;
                        }
                    }
                    for (int insert = 0; insert < count; insert++)
                    {
                        int fromIndex = order[insert];
                        if (fromIndex >= 0 && fromIndex < DetailGrid.Columns.Count)
                        {
                            try
                            {
                                DetailGrid.Columns[fromIndex].DisplayIndex = insert;
                            }
                            catch { }
                        }
                    }
                }
                else
                {
                    // 預設順序
                    for (int i = 0; i < DetailGrid.Columns.Count; i++)
                    {
                        try
                        {
                            DetailGrid.Columns[i].DisplayIndex = i;
                        }
                        catch { }
                    }
                }
                //儲存設定
                SaveColumnSetting();
            }
            catch (Exception es)
            {
                // Logged only; SaveColumnSetting is skipped when the failure happens before it.
                Func.SystemLogger(LogStatus.Error, this, new string[] { es.Message + Environment.NewLine + es.StackTrace });
            }
            DetailGrid.ColumnDisplayIndexChanged += DetailGrid_ColumnDisplayIndexChanged;
        }

        /// <summary>
        /// Restores TotalGrid the same way RestoreColumnSetting does for DetailGrid, with three
        /// differences: the header value must be exactly "True", missing positional flags default
        /// to visible, and the order is mirrored onto TotalGrid_total.
        /// </summary>
        private void RestoreTColumnSetting()
        {
            TotalGrid.ColumnDisplayIndexChanged -= TotalGrid_ColumnDisplayIndexChanged;
            try
            {
                string sIniPath = Prop.AppRootPath + "UserSetting.ini";
                // The header-keyed entry takes precedence. When it is present, the positional
                // visibility list is neither read nor used.
                string sVisible = TCoreAPI.Util.ReadString(Session, "PositionTracker_UserTotalColumnSetting", "", sIniPath, "utf-8", 1024);
                string sVisibility = "";
                if (string.IsNullOrEmpty(sVisible))
                {
                    sVisibility = TCoreAPI.Util.ReadString(Session, "PositionTracker_TotalColumnVisible", "", sIniPath, "utf-8", 1024);
                    if (Utility.IsNullOrEmpty(sVisibility)) sVisibility = Func.GetAppCommonProperty("PositionTracker_TotalColumnVisible", "").ToString();
                }
                string sIndex = TCoreAPI.Util.ReadString(Session, "PositionTracker_TotalColumnIndex", "", sIniPath, "utf-8", 1024);
                if (Utility.IsNullOrEmpty(sIndex)) sIndex = Func.GetAppCommonProperty("PositionTracker_TotalColumnIndex", "").ToString();
                
                if (!string.IsNullOrEmpty(sVisible))
                {
                    string[] visiblePairs = sVisible.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var visibleDict = new Dictionary<string, bool>();
                    foreach (var pair in visiblePairs)
                    {
                        var kv = pair.Split(new[] { ':' }, 2);
                        if (kv.Length == 2)
                        {
                            var key = kv[0];
                            // Case-sensitive match, so "true" means collapsed here, unlike the
                            // detail restore.
                            var vis = kv[1] == "True";
                            visibleDict[key] = vis;
                        }
                    }

                    foreach (var column in TotalGrid.Columns)
                    {
                        string header = "";
                        if (column is DataGridTextColumn textColumnHeader)
                        {
                            header = textColumnHeader.Header?.ToString() ?? "";
                        }
                        else if (column is DataGridTemplateColumn templateColumnHeader)
                        {
                            header = templateColumnHeader.Header?.ToString() ?? "";
                        }

                        // 根據不同的ResourceKey替換Header
                        if (string.IsNullOrEmpty(header))
                        {
                            // An empty header is always replaced by the Quote.k19 resource text.
                            // If that text is empty, the check below skips the column.
                            header = Func.GetResource("Quote.k19", "K-Bar").ToString();
                        }

                        // Columns whose header is not listed keep their current visibility.
                        if (!string.IsNullOrEmpty(header) && visibleDict.ContainsKey(header))
                        {
                            bool visible = visibleDict[header];
                            if (column is DataGridTextColumn textColumn)
                            {
                                textColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            }
                            else if (column is DataGridTemplateColumn templateColumn)
                            {
                                templateColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(sVisibility))
                {
                    // Missing flags are padded with "1", so columns added since the last save are
                    // shown; only an exact "1" makes a column visible.
                    var visibleCols = sVisibility.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    while (visibleCols.Count < TotalGrid.Columns.Count) visibleCols.Add("1");

                    for (int i = 0; i < TotalGrid.Columns.Count; i++)
                    {
                        var column = TotalGrid.Columns[i];
                        bool visible = visibleCols.Count > i && visibleCols[i] == "1";

                        if (column is DataGridTextColumn textColumn)
                        {
                            textColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else if (column is DataGridTemplateColumn templateColumn)
                        {
                            templateColumn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(sIndex))
                {
                    var tokens = sIndex.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Same inversion and upward placement as in RestoreColumnSetting; out-of-range
                    // slots are caught per column.
                    int count = Math.Max(tokens.Length, TotalGrid.Columns.Count);
                    var order = Enumerable.Repeat(-1, count).ToArray();
                    for (int i = 0; i < tokens.Length; i++)
                    {
                        int tos;
                        if (int.TryParse(tokens[i], out tos) && tos >= 0 && tos < count)
                        {
                            order[tos] = i;
                        }
                    }

                    for (int insert = 0; insert < count; insert++)
                    {
                        int fromIndex = order[insert];
                        if (fromIndex >= 0 && fromIndex < TotalGrid.Columns.Count)
                        {
                            try
                            {
                                TotalGrid.Columns[fromIndex].DisplayIndex = insert;
                                // TotalGrid_total gets the same DisplayIndex at the same position,
                                // which keeps both grids in matching column order. If TotalGrid
                                // throws first, this assignment is skipped for that column.
                                if (TotalGrid_total.Columns.Count > fromIndex)
                                {
                                    TotalGrid_total.Columns[fromIndex].DisplayIndex = insert;
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception es)
            {
                // Logged only; any columns already placed keep their new order.
                Func.SystemLogger(LogStatus.Error, this, new string[] { es.Message + Environment.NewLine + es.StackTrace });
            }
            // Reattached after the try/catch, so it is restored on failure too.
            TotalGrid.ColumnDisplayIndexChanged += TotalGrid_ColumnDisplayIndexChanged;
        }
    }
}
