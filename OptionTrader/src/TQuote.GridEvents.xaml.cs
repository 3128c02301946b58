/*
 * Handles mouse, selection, column and load events for a quote control built from three DataGrids:
 * a call grid, a put grid and a price grid. Mouse handlers climb the visual tree from the clicked
 * element to the nearest cell or column header. A left click on a put or call row broadcasts that
 * option's symbol through Func.SendMessage, and a right click stores the row's OptionData in
 * temp_option_data. Reordering columns on one side grid is mirrored onto the other, and each
 * reorder queues a save for a background worker. The selection handlers detach themselves while
 * they clear the other grids, and TQuote_Loaded sets up the layout, handlers and menus once, while
 * QuoteAPI_OnSetTopic reacts to topic strings.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using TCQuoteWrapperAPILib;

namespace OptionTrader
{
    public partial class TQuote : UserControl
    {
        /// <summary>
        /// A right click on the price grid only resets temp_option_data, so a later read of it
        /// cannot refer to an option from an earlier click on the put or call grid.
        /// </summary>
        private void dataGrid_Price_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// The action depends on the column's current display position, not on the column object,
        /// so after a reorder it follows whichever column now sits at position 3. Clicks that
        /// resolve to a cell, or to nothing, do nothing.
        /// </summary>
        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DependencyObject dependencyObject = (DependencyObject)e.OriginalSource;
                // The original source is usually an inner element such as a text block or border,
                // so the loop climbs parents until it reaches a cell or header, or runs off the
                // top of the tree and ends with null.
                while (dependencyObject != null && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }

                if (dependencyObject == null) return;
                if (dependencyObject is DataGridColumnHeader && (dependencyObject as DataGridColumnHeader).DisplayIndex == 3)
                {
                    JumpToATM();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Uses the same header test as columnHeader_Click: a left-button release on the header at
        /// display index 3 of the price grid calls JumpToATM, and a release on a cell does nothing.
        /// </summary>
        private void dataGrid_Price_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dependencyObject = (DependencyObject)e.OriginalSource;
                while (dependencyObject != null && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }

                if (dependencyObject == null) return;
                if (dependencyObject is DataGridColumnHeader && (dependencyObject as DataGridColumnHeader).DisplayIndex == 3)
                {
                    JumpToATM();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Each grid's menu-opening handler differs only in the grid it passes, so ChangeMenuItem
        /// can adjust that menu for the grid that is opening it.
        /// </summary>
        private void dataGrid_Price_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                ChangeMenuItem(dataGrid_Price);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        private void dataGrid_Put_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                ChangeMenuItem(dataGrid_Put);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        private void dataGrid_Call_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                ChangeMenuItem(dataGrid_Call);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Finds the row under the pointer from the visual tree rather than from SelectedItem,
        /// because a right click in a DataGrid does not by default move the selection to the
        /// clicked row.
        /// </summary>
        private void dataGrid_Put_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
                DependencyObject dependencyObject1 = (DependencyObject)e.OriginalSource;
                while (dependencyObject1 != null && !(dependencyObject1 is DataGridCell) && !(dependencyObject1 is DataGridColumnHeader))
                {
                    dependencyObject1 = VisualTreeHelper.GetParent(dependencyObject1);
                }

                // A click on a column header, or outside any cell, leaves temp_option_data null
                // from the reset above.
                if (dependencyObject1 == null)
                    return;
                else if (dependencyObject1 is DataGridCell)
                {
                    // The cell found above sits inside its DataGridRow, so the walk continues
                    // upward to reach the row container.
                    while (dependencyObject1 != null && !(dependencyObject1 is DataGridRow))
                    {
                        dependencyObject1 = VisualTreeHelper.GetParent(dependencyObject1);
                    }
                    DataGridRow dataGridRow = dependencyObject1 as DataGridRow;
                    if (dataGridRow != null)
                    {
                        // FindRowIndex gives -1 when the row was not generated by this grid's
                        // generator. Items[-1] then throws, and the catch below logs it with
                        // temp_option_data still null.
                        int rowIndex = FindRowIndex(dataGridRow);
                        DataGrid grid = dataGrid_Put;
                        OptionData optionData = grid.Items[rowIndex] as OptionData;

                        if (optionData != null)
                        {
                            temp_option_data = optionData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Mirrors dataGrid_Put_MouseRightButtonUp for the call grid: reset temp_option_data, then
        /// store the OptionData of the right-clicked row if one is found.
        /// </summary>
        private void dataGrid_Call_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
                DependencyObject dependencyObject1 = (DependencyObject)e.OriginalSource;
                while (dependencyObject1 != null && !(dependencyObject1 is DataGridCell) && !(dependencyObject1 is DataGridColumnHeader))
                {
                    dependencyObject1 = VisualTreeHelper.GetParent(dependencyObject1);
                }

                if (dependencyObject1 == null)
                    return;
                else if (dependencyObject1 is DataGridCell)
                {
                    while (dependencyObject1 != null && !(dependencyObject1 is DataGridRow))
                    {
                        dependencyObject1 = VisualTreeHelper.GetParent(dependencyObject1);
                    }
                    DataGridRow dataGridRow = dependencyObject1 as DataGridRow;
                    if (dataGridRow != null)
                    {
                        int rowIndex = FindRowIndex(dataGridRow);
                        DataGrid grid = dataGrid_Call;
                        OptionData optionData = grid.Items[rowIndex] as OptionData;

                        if (optionData != null)
                        {
                            temp_option_data = optionData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Gets the DataGrid that generated the row container and asks its generator for the item
        /// index, which the callers use to index Items. If the row belongs to no ItemsControl,
        /// dataGrid is null and the NullReferenceException reaches the caller's catch.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        /// <summary>
        /// A left click selects the row, so this handler can use SelectedItem directly. It acts
        /// only when the click resolved to a cell and a row is selected, and it ignores header
        /// clicks.
        /// </summary>
        private void dataGrid_Put_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dependencyObject = (DependencyObject)e.OriginalSource;
                while (dependencyObject != null && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }
                if (dependencyObject != null && dependencyObject is DataGridCell && dataGrid_Put.SelectedIndex >= 0)
                {
                    OptionData optionData = dataGrid_Put.SelectedItem as OptionData;
                    if (optionData != null)
                    {
                        TCoreAPI.DataObject dataObject = new TCoreAPI.DataObject();
                        dataObject.Symbol = optionData.Symbol;
                        dataObject.SecurityName = optionData.SecurityName;
                        // The same symbol goes out three times: twice as a DataObject carrying
                        // symbol and security name under two message names, and once as a plain
                        // symbol string for MatchList.ChangeSymbol.
                        Func.SendMessage(this, I4Framework.Define.MessageType.General, dataObject, "I4_ChangeSymbol");
                        Func.SendMessage(this, I4Framework.Define.MessageType.General, dataObject, "ChangeSymbol1");
                        Func.SendMessage(this, I4Framework.Define.MessageType.General, optionData.Symbol, "MatchList.ChangeSymbol");
                        // The order box follows the clicked put only when the app-wide property
                        // UseLastFiveOrderBox is the string "1". The default is "0" when the
                        // property is absent.
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                        {
                            Common.ChangeOrderBoxSymbol(optionData.Symbol);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Same flow as the put grid handler, but for the selected call row.
        /// </summary>
        private void dataGrid_Call_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dependencyObject = (DependencyObject)e.OriginalSource;
                while (dependencyObject != null && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }

                if (dependencyObject != null && dependencyObject is DataGridCell && dataGrid_Call.SelectedIndex >= 0)
                {
                    OptionData optionData = dataGrid_Call.SelectedItem as OptionData;
                    if (optionData != null)
                    {
                        TCoreAPI.DataObject dataObject = new TCoreAPI.DataObject();
                        dataObject.Symbol = optionData.Symbol;
                        dataObject.SecurityName = optionData.SecurityName;
                        Func.SendMessage(this, I4Framework.Define.MessageType.General, dataObject, "I4_ChangeSymbol");
                        Func.SendMessage(this, I4Framework.Define.MessageType.General, dataObject, "ChangeSymbol1");
                        Func.SendMessage(this, I4Framework.Define.MessageType.General, optionData.Symbol, "MatchList.ChangeSymbol");
                        // Unlike the put grid handler, this call is made without checking
                        // UseLastFiveOrderBox.
                        Common.ChangeOrderBoxSymbol(optionData.Symbol);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// ClickCount is 2 only on the second press of a double click, so single clicks and any
        /// third press do not open the settings window.
        /// </summary>
        private void border_CallPut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    ShowSettingWindow();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Setting DisplayIndex on the call grid raises ColumnDisplayIndexChanged there. Without
        /// detaching both handlers first, that event would mirror the order back onto the put grid,
        /// and the two grids would bounce the change between them. SetColumnOrderFromPut catches
        /// its own exceptions, so the reattach lines below still run after a failed mirror.
        /// </summary>
        private void dataGrid_Put_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                dataGrid_Call.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
                SetColumnOrderFromPut();
                dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Counterpart of the put handler: both handlers are detached while the call grid's order
        /// is copied onto the put grid, then attached again.
        /// </summary>
        private void dataGrid_Call_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                dataGrid_Call.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
                SetColumnOrderFromCall();
                dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Clearing SelectedIndex on the other grids raises their SelectedCellsChanged events. All
        /// three handlers are detached so those clears do not run the other handlers and undo this
        /// grid's selection.
        /// </summary>
        private void dataGrid_Put_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                dataGrid_Price.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
                dataGrid_Call.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
                dataGrid_Put.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);
                // A change that leaves the put grid with no selection, such as a deselect, does
                // not touch the other grids.
                if (dataGrid_Put.SelectedIndex >= 0)
                {
                    dataGrid_Price.SelectedIndex = -1;
                    dataGrid_Call.SelectedIndex = -1;
                }
                dataGrid_Price.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
                dataGrid_Call.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
                dataGrid_Put.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Same pattern as the put handler: when the call grid gains a selection, the price and put
        /// grids are cleared while all three handlers are detached.
        /// </summary>
        private void dataGrid_Call_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                dataGrid_Price.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
                dataGrid_Call.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
                dataGrid_Put.SelectedCellsChanged -= new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);
                if (dataGrid_Call.SelectedIndex >= 0)
                {
                    dataGrid_Price.SelectedIndex = -1;
                    dataGrid_Put.SelectedIndex = -1;
                }
                dataGrid_Price.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Price_SelectedCellsChanged);
                dataGrid_Call.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Call_SelectedCellsChanged);
                dataGrid_Put.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dataGrid_Put_SelectedCellsChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// The price grid immediately drops any selection it receives. Setting -1 here raises the
        /// event again while this handler is still attached, but that second pass finds nothing
        /// selected, so setting -1 changes nothing and no further event follows.
        /// </summary>
        private void dataGrid_Price_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                dataGrid_Price.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// The settings window is created once, with this control passed to its constructor, and
        /// the same instance is reused on later double clicks. ShowDialog blocks until it closes.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                if (setting_win == null)
                    setting_win = new ColumnSettingWindow(this);
                setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Copies the put grid's visual column order onto the call grid. Column i of the put grid
        /// is paired with column Length-1-i of the call grid, so both grids must have the same
        /// number of columns, and every put column must be a DataGridTextColumn or the cast throws
        /// into the catch.
        /// </summary>
        private void SetColumnOrderFromPut()
        {
            Logger.Debug(this, "[SetColumnOrderFromPut] start");

            try
            {
                string order = "";
                // Joins each put column's DisplayIndex in column order, for example "0,2,1" for
                // three columns where column 1 has been dragged to the end.
                foreach (var column in dataGrid_Put.Columns)
                {
                    if (order.Length > 0)
                        order += ",";
                    order += ((DataGridTextColumn)column).DisplayIndex.ToString();
                }
                if (order != "")
                {
                    string[] cols = order.Split(',');
                    int[] temp = new int[cols.Length];
                    for (int x = 0; x < cols.Length; x++)
                    {
                        // DisplayIndex values are a permutation of 0..n-1, so this builds the
                        // inverse map temp[displayPosition] = columnIndex. For "0,2,1" this gives
                        // temp = [0,2,1]: position 1 shows column 2, and position 2 shows column
                        // 1.
                        temp[int.Parse(cols[x])] = x;
                    }
                    // With ColumnSymmetry "1" the call grid becomes a mirror image of the put
                    // grid. For temp = [0,2,1], call column 2 gets display index 2, call column 0
                    // gets 1, and call column 1 gets 0. Otherwise each paired call column takes
                    // the same position x: call column 2 gets 0, column 0 gets 1, and column 1
                    // gets 2.
                    if (ColumnSymmetry == "1")
                    {
                        for (int x = 0; x < temp.Length; x++)
                        {
                            dataGrid_Call.Columns[temp.Length - 1 - temp[x]].DisplayIndex = temp.Length - 1 - x;
                        }
                    }
                    else
                    {
                        for (int x = 0; x < temp.Length; x++)
                        {
                            dataGrid_Call.Columns[temp.Length - 1 - temp[x]].DisplayIndex = x;
                        }
                    }

                    // Each reorder queues one save request. The worker is created and started on
                    // the first reorder and resumed on later ones, so the save runs off the UI
                    // thread.
                    SaveColumnSettingQueue.Enqueue("SaveColumnSetting");                    

                    if (worker_SaveColumnSetting == null)
                    {
                        worker_SaveColumnSetting = new Worker_SaveColumnSetting(this);
                        worker_SaveColumnSetting.Start();
                    }
                    else
                    {
                        worker_SaveColumnSetting.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Mirror of SetColumnOrderFromPut with the grids swapped: the call grid's display order is
        /// inverted into temp, and the paired put columns (index Length-1-i) are repositioned,
        /// mirrored or not according to ColumnSymmetry.
        /// </summary>
        private void SetColumnOrderFromCall()
        {
            Logger.Debug(this, "[SetColumnOrderFromCall] start");

            try
            {
                string order = "";
                foreach (var column in dataGrid_Call.Columns)
                {
                    if (order.Length > 0)
                        order += ",";
                    order += ((DataGridTextColumn)column).DisplayIndex.ToString();
                }
                if (order != "")
                {
                    string[] cols = order.Split(',');
                    int[] temp = new int[cols.Length];
                    for (int x = 0; x < cols.Length; x++)
                    {
                        temp[int.Parse(cols[x])] = x;
                    }
                    if (ColumnSymmetry == "1")
                    {
                        for (int x = 0; x < temp.Length; x++)
                        {
                            dataGrid_Put.Columns[temp.Length - 1 - temp[x]].DisplayIndex = temp.Length - 1 - x;
                        }
                    }
                    else
                    {
                        for (int x = 0; x < temp.Length; x++)
                        {
                            dataGrid_Put.Columns[temp.Length - 1 - temp[x]].DisplayIndex = x;
                        }
                    }

                    // Queues a save and starts or resumes the single save worker, as in
                    // SetColumnOrderFromPut.
                    SaveColumnSettingQueue.Enqueue("SaveColumnSetting");
                    if (worker_SaveColumnSetting == null)
                    {
                        worker_SaveColumnSetting = new Worker_SaveColumnSetting(this);
                        worker_SaveColumnSetting.Start();
                    }
                    else
                    {
                        worker_SaveColumnSetting.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Loaded can fire again whenever the control is re-added to the visual tree. The setup
        /// body runs only while QuoteAPI is still null, so later Loaded events with it set do
        /// nothing.
        /// </summary>
        private void TQuote_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (QuoteAPI == null)
                {
                    Thread ct = new Thread(new ThreadStart(this.ct));
                    ct.Start();
                    // Tag selects a layout for the price grid. "-1" leaves only column 3 visible
                    // and narrows the middle grid column to 80. "0" only sets noDisableCheckBox.
                    // "1" sets noDisableCheckBox and keeps columns 1, 3 and 5 with blank side
                    // headers, widths 35/star/35, in a 130-wide middle column. Any other Tag, or a
                    // null one, keeps the default layout.
                    if (this.Tag != null)
                    {
                        if (this.Tag.ToString() == "-1")
                        {
                            dataGrid_Price.Columns[0].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[1].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[2].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[4].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[5].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[6].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[2].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                            myGrid.ColumnDefinitions[1].Width = new GridLength(80);
                        }
                        else if (this.Tag.ToString() == "0")
                        {
                            noDisableCheckBox = true;
                        }
                        else if (this.Tag.ToString() == "1")
                        {
                            noDisableCheckBox = true;
                            dataGrid_Price.Columns[0].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[2].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[4].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[6].Visibility = Visibility.Collapsed;
                            dataGrid_Price.Columns[1].Header = "";
                            dataGrid_Price.Columns[5].Header = "";
                            dataGrid_Price.Columns[1].Width = new DataGridLength(35);
                            dataGrid_Price.Columns[3].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                            dataGrid_Price.Columns[5].Width = new DataGridLength(35);
                            myGrid.ColumnDefinitions[1].Width = new GridLength(130);
                        }
                    }
                    // The display-index handlers are attached only after the restore, so any
                    // column moves the restore makes do not trigger mirroring or queue a save.
                    RestoreColumnSetting();

                    dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                    dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
                    // Each grid gets its own menu from a separate CreateContextMenu call, and
                    // QuoteAPI_OnSetTopic later searches each of these three menus independently.
                    dataGrid_Call.ContextMenu = CreateContextMenu();
                    dataGrid_Put.ContextMenu = CreateContextMenu();
                    dataGrid_Price.ContextMenu = CreateContextMenu();
                    // The target symbol list comes from an app-wide property, defaulting to an
                    // empty string, and is sent at ContextIdle priority so it is handled after
                    // pending layout and input work.
                    string symbolList = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    Func.SendMessage(this, I4Framework.Define.MessageType.General, symbolList, DispatcherPriority.ContextIdle, "OrderManager_SetFilter");

                    // In the mirrored layout the put grid's columns read right to left, so its
                    // scroll viewer starts at the right end.
                    if (ColumnSymmetry == "1")
                    {
                        scrollViewer_Put.ScrollToRightEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }

        /// <summary>
        /// Dispatches on the topic string and ignores any topic it does not list. Only the
        /// App_GreeksList branch posts work to the Dispatcher, and the other branches act directly
        /// in this callback.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                if (strTopic == "App_GreeksList")
                {
                    // GreeksList is stored even when it is empty, but only a non-empty value makes
                    // the menus change. An empty value leaves the GreeksCalc items with whatever
                    // visibility they already have.
                    GreeksList = strParam;
                    if (!string.IsNullOrEmpty(GreeksList))
                    {
                        // Menu items belong to the UI thread, so the visibility change is posted
                        // at ContextIdle instead of being made here. The outer catch cannot see
                        // errors in the posted lambda, so the empty catch discards them. For
                        // example, a menu item with a null Tag throws there and skips the
                        // remaining searches.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(()=> {
                            
                            try
                            {
                                // Only the first item tagged GreeksCalc in each menu is made
                                // visible, and each loop stops at that item.
                                foreach (var item in dataGrid_Call.ContextMenu.Items)
                                {
                                    MenuItem mi = item as MenuItem;
                                    if (mi != null)
                                    {
                                        if (mi.Tag.ToString() == "GreeksCalc")
                                        {
                                            mi.Visibility = Visibility.Visible;
                                            break;
                                        }
                                    }
                                }
                                foreach (var item in dataGrid_Put.ContextMenu.Items)
                                {
                                    MenuItem mi = item as MenuItem;
                                    if (mi != null)
                                    {
                                        if (mi.Tag.ToString() == "GreeksCalc")
                                        {
                                            mi.Visibility = Visibility.Visible;
                                            break;
                                        }
                                    }
                                }
                                foreach (var item in dataGrid_Price.ContextMenu.Items)
                                {
                                    MenuItem mi = item as MenuItem;
                                    if (mi != null)
                                    {
                                        if (mi.Tag.ToString() == "GreeksCalc")
                                        {
                                            mi.Visibility = Visibility.Visible;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            { }
                        }));
                    }
                }
                else if (strTopic == "App_UpdateGreeksSetting2")
                {
                    // Of the App_UpdateGreeksSetting2 parameters, only "LeftDayType" leads to a
                    // recalculation through SetLeftDay.
                    if (strParam == "LeftDayType")
                    {
                        SetLeftDay();
                    }
                }
                else if (strTopic == "App_UpdateGreeksSetting")
                {
                    // Looks up the underlying of the stored symbol again and sends
                    // OptionTrader_SetPLPriceList only when the value differs from
                    // Common.UnderlyingG. An unchanged underlying, or an empty stored symbol,
                    // sends nothing.
                    if (!string.IsNullOrEmpty(Common.symbol_use_to_get_underlying))
                    {
                        string underlying = Util.GetSingleInstrumentInfo("Underlying.G", Common.symbol_use_to_get_underlying);
                        if (underlying != Common.UnderlyingG)
                        {
                            Common.UnderlyingG = underlying;
                            Func.SendMessage(this, I4Framework.Define.MessageType.General, null, DispatcherPriority.ContextIdle, "OptionTrader_SetPLPriceList");
                        }
                    }
                }
                else if (strTopic == "App_UpdateQuotePreference")
                {
                    // Drops the cached default and user quote dictionaries for the key strParam.
                    // TryRemove on a missing key just returns false, and the removed values in
                    // temp_dict are discarded.
                    if (!string.IsNullOrEmpty(strParam))
                    {
                        Dictionary<string, string> temp_dict;
                        Common.dictString2dic_default_quote.TryRemove(strParam, out temp_dict);
                        Common.dictString2dic_user_quote.TryRemove(strParam, out temp_dict);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.SYSTEM, this, (new string[]
                {
                    (ex.Message + Environment.NewLine + ex.StackTrace)
                }));
            }
        }


    }
}
