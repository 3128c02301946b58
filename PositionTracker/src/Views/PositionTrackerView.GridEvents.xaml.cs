/*
 * Handles mouse, context-menu and column-order events for the view's detail, total, subtotal and
 * month grids, and turns them into changes to shared state or into messages published on the event
 * platform. Left clicks on numeric detail cells move an entry in Common.CalList through add,
 * subtract and removal. Each step restyles the cell and sends a restart message to the calculation
 * tool. Right clicks store the clicked column's display index in a field kept for each grid.
 * Opening a menu relabels its freeze item from the grid's current frozen state, and menu items
 * dispatch on their Tag string to open widgets, export CSV, copy RTD links or edit column
 * settings. Column reorders and visibility changes are saved through the Save method that matches
 * the grid.
 */
#region

using I4Framework;
using static I4Framework.Define;
using PositionTracker.DataModels;
using PositionTracker.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Timers;
using System.Diagnostics;
using TCoreAPI;
using Puzzle.Predefine.Interfaces;
using Xceed.Wpf.Toolkit;
using Path = System.Windows.Shapes.Path;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media.Effects;
using System.Runtime.Remoting.Messaging;
using System.Transactions;
using Newtonsoft.Json;

#endregion

namespace PositionTracker.Views
{
    /// <summary>
    ///     PositionTrackerView.xaml 的互動邏輯
    /// </summary>
    public partial class PositionTrackerView : UserControl, INotifyPropertyChanged
    {
        #region event

        /// <summary>
        /// Moves the clicked detail cell through the shared calculation list: the first click adds
        /// it, the second makes it subtract, and the third removes it. This works only while UseCal
        /// is set.
        /// </summary>
        private void DetailGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(!UseCal) return;
            try
            {
                // Walks up the visual tree from the element actually hit to the enclosing
                // DataGridCell. Clicks on headers, scrollbars or empty space reach the root, end
                // as null, and return without any change.
                var dependencyObject = (DependencyObject)e.OriginalSource;
                while (dependencyObject != null && !(dependencyObject is DataGridCell))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }

                if (dependencyObject == null)
                {
                    return;
                }

                int index = DetailGrid.SelectedIndex;
                DataGridCellInfo ci = DetailGrid.CurrentCell;
                string header = "";
                string symbolname = "";
                // Only bound columns take part, because a template column has no Binding that can
                // be evaluated here. Clicks on template columns fall through and change nothing.
                if (ci.Column is DataGridBoundColumn bc)
                {
                    // A temporary element whose DataContext is the row item evaluates the column's
                    // own binding into its Tag. This reads the displayed value without knowing
                    // which property the column shows.
                    FrameworkElement element = new FrameworkElement() { DataContext = ci.Item };
                    BindingOperations.SetBinding(element, FrameworkElement.TagProperty, bc.Binding);

                    // A null binding result throws at ToString and is logged by the catch. A value
                    // like "1250.5" parses and becomes Dec, while text such as a symbol name fails
                    // to parse and leaves the list unchanged.
                    string columnValue = element.Tag.ToString();
                    decimal res;
                    if (!decimal.TryParse(columnValue, out res))
                    {
                        return;
                    }
                    // The header text, not the column index, identifies the column in the
                    // calculation entry, so reordering columns does not break an existing entry.
                    header = bc.Header.ToString();
                    if (DetailGrid.SelectedItem is PositionData pd)
                    {
                        symbolname = pd.Symbol;
                    }

                    if (dependencyObject is DataGridCell cell)
                    {
                        // An entry is keyed by column header plus row symbol and account. A second
                        // click on the same column of the same row finds the existing entry instead
                        // of adding a duplicate.
                        CalMember calmember = Common.CalList.FirstOrDefault(x => x.ColumHeader == header && x.SymbolName == symbolname && Equals((x.Cell?.DataContext as PositionData)?.AccountID, (DetailGrid.SelectedItem as PositionData)?.AccountID));
                        // An existing Addition entry becomes Subtraction with the "-" sign and
                        // ReduceCellStyle. An existing Subtraction entry gets its saved style back
                        // and is removed from the list. The full cycle over three clicks is
                        // therefore +, then -, then gone.
                        if (calmember != null)
                        {
                            if (calmember.Operation == OperationCal.Addition)
                            {
                                cell.Style = Func.GetResource("ReduceCellStyle") as Style;
                                calmember.Operation = OperationCal.Subtraction;
                                calmember.Symbol = "-";
                            }
                            else if (calmember.Operation == OperationCal.Subtraction)
                            {
                                cell.Style = calmember.Oristyle;
                                Common.CalList.Remove(calmember);
                            }
                        }
                        else
                        {
                            // The cell's current style is saved in Oristyle before AddCellStyle
                            // replaces it, so the removal step can restore what the cell looked
                            // like before. Qty starts at 1 and Dec holds the parsed value.
                            CalMember clmb = new CalMember()
                            {
                                ColumHeader = header,
                                Dec = res,
                                SymbolName = symbolname,
                                Qty = 1,
                                Operation = OperationCal.Addition,
                                Oristyle = cell.Style,
                                Symbol = "+"
                            };
                            cell.Style = Func.GetResource("AddCellStyle") as Style;
                            // Keeping the cell lets later lookups read the row's AccountID through
                            // Cell.DataContext. The duplicate check above depends on this.
                            clmb.Cell = cell;
                            Common.CalList.Add(clmb);
                        }
                        // Sent after every add, flip or removal so the calculation tool rebuilds
                        // from the updated CalList.
                        Func.SendMessage(this, MessageType.Redirect, null, $"PositionTracker_RestartCalTool");
                    }


                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed click does not escape the UI
                // event handler.
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Relabels the first item of TotalGrid's context menu just before it shows. The label
        /// reads Release Column with an unlock icon when columns are frozen, and Freeze Column with
        /// a lock icon otherwise. Both texts come from resource keys that have English fallbacks.
        /// </summary>
        private void TotalGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                if (sender is DataGrid dg)
                {
                    if (TotalGrid.FrozenColumnCount > 0)
                    {
                        // The freeze item sits at index 0 of this menu but at index 2 of
                        // DetailGrid's menu. If that slot is not a MenuItem, the cast throws and
                        // the exception is logged.
                        MenuItem column = (MenuItem)TotalGrid.ContextMenu.Items[0];
                        column.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                        Image imgcol = new Image();
                        // The icon is loaded again from the app dictionaries path each time the
                        // menu opens and is shown at 18 by 18.
                        imgcol.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        imgcol.Height = 18;
                        imgcol.Width = 18;
                        column.Icon = imgcol;
                    }
                    else
                    {
                        MenuItem column = (MenuItem)TotalGrid.ContextMenu.Items[0];
                        column.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image imgcol = new Image();
                        imgcol.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        imgcol.Height = 18;
                        imgcol.Width = 18;
                        column.Icon = imgcol;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Right clicks on RTotalGrid record the column under the pointer in RTfrozenColumnIndex.
        /// The upward walk stops at either a cell or a column header, so both count. DisplayIndex
        /// is the on-screen position, which can differ from the position in Columns after the user
        /// drags columns.
        /// </summary>
        private void RTotalGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dependencyObject = (DependencyObject)e.OriginalSource;
                while (dependencyObject != null && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }

                if (dependencyObject == null)
                {
                    return;
                }
                if (dependencyObject is DataGridColumnHeader)
                {
                    DataGridColumnHeader tmphearder = dependencyObject as DataGridColumnHeader;
                    RTfrozenColumnIndex = tmphearder.DisplayIndex;
                }
                else if (dependencyObject is DataGridCell)
                {
                    DataGridCell tmpcell = dependencyObject as DataGridCell;
                    RTfrozenColumnIndex = tmpcell.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Same walk as the other right-click handlers, but the result is stored in
        /// TfrozenColumnIndex for TotalGrid. Clicks outside any cell or header leave the stored
        /// index unchanged.
        /// </summary>
        private void TotalGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dependencyObject = (DependencyObject)e.OriginalSource;
                while (dependencyObject != null && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }

                if (dependencyObject == null)
                {
                    return;
                }
                if (dependencyObject is DataGridColumnHeader)
                {
                    DataGridColumnHeader tmphearder = dependencyObject as DataGridColumnHeader;
                    TfrozenColumnIndex = tmphearder.DisplayIndex;
                }
                else if (dependencyObject is DataGridCell)
                {
                    DataGridCell tmpcell = dependencyObject as DataGridCell;
                    TfrozenColumnIndex = tmpcell.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Saves TotalGrid's layout and then copies each column's DisplayIndex to the column at the
        /// same position in TotalGrid_total, so the two grids stay aligned. TotalGrid_total needs
        /// at least as many columns as TotalGrid, because it is indexed with the same i.
        /// </summary>
        private void TotalGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveTColumnSetting();

            for (int i = 0; i < TotalGrid.Columns.Count; i++)
            {
                int disindex = TotalGrid.Columns[i].DisplayIndex;
                TotalGrid_total.Columns[i].DisplayIndex = disindex;
            }
        }

        /// <summary>
        /// Only saves the new subtotal column order. No companion grid is realigned here.
        /// </summary>
        private void SubtotalGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveSubTColumnSetting();
        }

        /// <summary>
        /// Same relabelling as the TotalGrid menu, but the freeze item is read from index 2 of
        /// DetailGrid's context menu. The check uses DetailGrid.FrozenColumnCount.
        /// </summary>
        private void DetailGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                if (sender is DataGrid dg)
                {
                    if (DetailGrid.FrozenColumnCount > 0)
                    {
                        MenuItem column = (MenuItem)DetailGrid.ContextMenu.Items[2];
                        column.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                        Image imgcol = new Image();
                        imgcol.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        imgcol.Height = 18;
                        imgcol.Width = 18;
                        column.Icon = imgcol;
                    }
                    else
                    {
                        MenuItem column = (MenuItem)DetailGrid.ContextMenu.Items[2];
                        column.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image imgcol = new Image();
                        imgcol.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        imgcol.Height = 18;
                        imgcol.Width = 18;
                        column.Icon = imgcol;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Records the right-clicked column of DetailGrid in frozenColumnIndex, accepting either a
        /// cell or a header. Clicks that find neither return early and keep the previous index.
        /// </summary>
        private void DetailGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dependencyObject = (DependencyObject)e.OriginalSource;
                while (dependencyObject != null && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }

                if (dependencyObject == null)
                {
                    return;
                }
                if (dependencyObject is DataGridColumnHeader)
                {
                    DataGridColumnHeader tmphearder = dependencyObject as DataGridColumnHeader;
                    frozenColumnIndex = tmphearder.DisplayIndex;
                }
                else if (dependencyObject is DataGridCell)
                {
                    DataGridCell tmpcell = dependencyObject as DataGridCell;
                    frozenColumnIndex = tmpcell.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Saves the detail grid's column order each time a column's display index changes.
        /// </summary>
        private void DetailGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// Keeps SymbolName and SelectPd in step with the selected detail row. When the selection
        /// is empty or is not a PositionData, both keep their previous values.
        /// </summary>
        private void DetailGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (!(DetailGrid.SelectedItem is PositionData pd))
                {
                    return; 
                }
                SymbolName = pd.Symbol;
                SelectPd = pd;
            }

            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Saves the month grid's column order after a display index change.
        /// </summary>
        private void MonthGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveMColumnSetting();
        }

        /// <summary>
        /// Handles a button in a row. The button's Tag carries that row's PositionData, and the
        /// handler publishes an open-widget request on the docking tab channel with the row's
        /// broker, account and symbol. Args comes from the global OrderBoxType setting, so the
        /// configured order box type decides which widget opens. A Tag that is not PositionData
        /// does nothing.
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                PositionData pd = btn.Tag as PositionData;
                if (pd != null)
                {
                    OpenWidgetEventPlatformArgs openvargs = new OpenWidgetEventPlatformArgs(this);
                    openvargs.BrokerId = pd.BrokerID;
                    openvargs.AccountId = pd.AccountID;
                    openvargs.Symbol = pd.Symbol;
                    openvargs.Args = PositionTrackerModule.GobalSetting.OrderBoxType;
                    openvargs.SyncSymbol = true;
                    openvargs.SetChannel(EventPlatformChannelEnum.EVENTPLATFORMCHANNEL_TOPIC_DOCKING_TABWIDGET);
                    openvargs.AddNewWindow = true;
                    PositionTrackerModule.EventPlatform.FetchEventPlatform(openvargs.EventPlatformChannel).Publish(openvargs);
                }
            }
            catch (Exception ex)
            {
                PositionTrackerModule.WriteLog($"{ex.Message}{Environment.NewLine}{ex.StackTrace}", (int)NLoggerLevel.Error);
            }
        }

        /// <summary>
        /// Toggles the module-wide debug flag only when both left Shift and left Ctrl are held
        /// during the right click. Plain right clicks, and the right-hand modifier keys, do
        /// nothing.
        /// </summary>
        private void Debug_MouseRightClick(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                PositionTrackerModule.IsDebugMode = !PositionTrackerModule.IsDebugMode;
            }
        }

        /// <summary>
        /// Looks up symbol info for the selected detail row and publishes it on the initial-symbols
        /// topic. Errors are logged at Debug level and not at Error level.
        /// </summary>
        private void detailGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PositionData pd = DetailGrid.SelectedItem as PositionData;
            try
            {
                if (pd == null)
                {
                    return;
                }

                var symbol = PositionTrackerModule.SymbolInfoService.GetSymbolInfo(pd.Symbol);
                EventPlatformArgs eventArgs = new EventPlatformArgs(this) { Args = symbol };
                PositionTrackerModule.EventPlatform.FetchEventPlatform(EventPlatformChannelEnum.EVENTPLATFORMCHANNEL_TOPIC_INITIAL_SYMBOLS).Publish(eventArgs);
            }
            catch (Exception ex)
            {
                PositionTrackerModule.WriteLog($"{ex.ToString()}", (int)NLoggerLevel.Debug);
            }
        }



        /// <summary>
        /// Expands or collapses the group whose header row's GroupName equals the clicked border's
        /// Tag, then shows the up arrow when expanded and the down arrow when collapsed. The arrows
        /// are found by name within the border's name scope. Because of the break, only the first
        /// matching group row is toggled.
        /// </summary>
        private void border_Variety_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            { 
                Border goldBorder = sender as Border;
                string ttag = goldBorder.Tag.ToString();
                foreach (var item in viewModel.PositionLists)
                {
                    PositionData pd = item as PositionData;
                    // Only rows with IsGroup set hold the expansion state. Member rows that share
                    // the GroupName are skipped.
                    if (pd != null && pd.GroupName == ttag && pd.IsGroup)
                    {
                        var tmparrowup = goldBorder.FindName("img_ArrowUp") as Path;
                        var tmparrowdown = goldBorder.FindName("img_ArrowDown") as Path;
                        pd.IsExpanded = !pd.IsExpanded;
                        if (pd.IsExpanded)
                        {
                            tmparrowup.Visibility = Visibility.Visible;
                            tmparrowdown.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            tmparrowup.Visibility = Visibility.Collapsed;
                            tmparrowdown.Visibility = Visibility.Visible;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                PositionTrackerModule.WriteLog($"{ex.ToString()}", (int)NLoggerLevel.Debug);
            }
        }


        /// <summary>
        /// Passes the clicked Border's Tag to the view model's expandTitle. A sender that is not a
        /// Border, or a null Tag, throws and is logged at Debug level.
        /// </summary>
        private void totalGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string tag = (sender as Border).Tag.ToString();
                viewModel.expandTitle(tag);              
            }
            catch (Exception ex)
            {
                PositionTrackerModule.WriteLog($"{ex.ToString()}", (int)NLoggerLevel.Debug);
            }
        }

        private void CancelPosition(PositionData pdata, string userKey3, int price_type = 0, int tick = 0)
        {
           
        }

        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick, string userKey3 = "PositionTracker")
        {
           
        }

        private void CloseFuturePosition(PositionData pdata, int qty, int side, int price_type, int tick, string userKey3 = "PositionTracker")
        {
            
        }

        private void CloseOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick, string userKey3 = "PositionTracker")
        {
            
        }

        /// <summary>
        /// Single handler for the context menu items, which dispatches on MenuItem.Tag. The
        /// selected detail row is read before the try. Every widget-opening case does nothing when
        /// no PositionData row is selected.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            PositionData pd = DetailGrid.SelectedItem as PositionData;
            try
            {
                MenuItem mi = sender as MenuItem;
                string tag = mi.Tag.ToString();
                switch (tag)
                {
                    // The open-widget cases differ only in Args and SyncSymbol. Each one publishes
                    // on the docking tab channel with AddNewWindow set. SyncSymbol is true for the
                    // flash order box, the order ticket and the candle chart, and false for the
                    // two chart views further down.
                    case "OpenWidget_FlashOrderBoxView":
                        if (pd != null)
                        {
                            OpenWidgetEventPlatformArgs openvargs = new OpenWidgetEventPlatformArgs(this);
                            openvargs.Symbol = pd.Symbol;
                            openvargs.BrokerId = pd.BrokerID;
                            openvargs.AccountId = pd.AccountID;
                            openvargs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.FlashOrderBoxView;
                            openvargs.SyncSymbol = true;
                            openvargs.SetChannel(EventPlatformChannelEnum.EVENTPLATFORMCHANNEL_TOPIC_DOCKING_TABWIDGET);
                            openvargs.AddNewWindow = true;
                            PositionTrackerModule.EventPlatform.FetchEventPlatform(openvargs.EventPlatformChannel).Publish(openvargs);
                        }
                        break;
                    case "OpenWidget_OrderTicket":
                        if (pd != null)
                        {
                            OpenWidgetEventPlatformArgs openvargs = new OpenWidgetEventPlatformArgs(this);
                            openvargs.Symbol = pd.Symbol;
                            openvargs.BrokerId = pd.BrokerID;
                            openvargs.AccountId = pd.AccountID;
                            openvargs.Args = MenuGroupItems.OrderTicket;
                            openvargs.SyncSymbol = true;
                            openvargs.SetChannel(EventPlatformChannelEnum.EVENTPLATFORMCHANNEL_TOPIC_DOCKING_TABWIDGET);
                            openvargs.AddNewWindow = true;
                            PositionTrackerModule.EventPlatform.FetchEventPlatform(openvargs.EventPlatformChannel).Publish(openvargs);
                        }
                        break;
                    case "3":
                        if (pd != null)
                        {
                            OpenWidgetEventPlatformArgs openvargs = new OpenWidgetEventPlatformArgs(this);
                            openvargs.Symbol = pd.Symbol;
                            openvargs.BrokerId = pd.BrokerID;
                            openvargs.AccountId = pd.AccountID;
                            // Uses the preset candle chart item when dict_widget_name contains
                            // "CandlestickChart", and falls back to E_CANDLESTICK_CHART_CPP
                            // otherwise.
                            if (dict_widget_name.ContainsKey("CandlestickChart"))
                            {
                                openvargs.Args = MenuGroupItems.PresetCandleChart;
                            }
                            else
                            {
                                openvargs.Args = MenuGroupItems.E_CANDLESTICK_CHART_CPP;
                            }

                            openvargs.SyncSymbol = true;
                            openvargs.SetChannel(EventPlatformChannelEnum.EVENTPLATFORMCHANNEL_TOPIC_DOCKING_TABWIDGET);
                            openvargs.AddNewWindow = true;
                            PositionTrackerModule.EventPlatform.FetchEventPlatform(openvargs.EventPlatformChannel).Publish(openvargs);
                        }
                        break;
                    case "OpenWidget_TechChartView":
                        if (pd != null)
                        {
                            OpenWidgetEventPlatformArgs openvargs = new OpenWidgetEventPlatformArgs(this);
                            openvargs.Symbol = pd.Symbol;
                            openvargs.BrokerId = pd.BrokerID;
                            openvargs.AccountId = pd.AccountID;
                            openvargs.Args = MenuGroupItems.TechChartView;
                            openvargs.SyncSymbol = false;
                            openvargs.SetChannel(EventPlatformChannelEnum.EVENTPLATFORMCHANNEL_TOPIC_DOCKING_TABWIDGET);
                            openvargs.AddNewWindow = true;
                            PositionTrackerModule.EventPlatform.FetchEventPlatform(openvargs.EventPlatformChannel).Publish(openvargs);
                        }
                        break;
                    case "OpenWidget_TVChartView":
                        if (pd != null)
                        {
                            OpenWidgetEventPlatformArgs openvargs = new OpenWidgetEventPlatformArgs(this);
                            openvargs.Symbol = pd.Symbol;
                            openvargs.BrokerId = pd.BrokerID;
                            openvargs.AccountId = pd.AccountID;
                            openvargs.Args = MenuGroupItems.TVChartView;
                            openvargs.SyncSymbol = false;
                            openvargs.SetChannel(EventPlatformChannelEnum.EVENTPLATFORMCHANNEL_TOPIC_DOCKING_TABWIDGET);
                            openvargs.AddNewWindow = true;
                            PositionTrackerModule.EventPlatform.FetchEventPlatform(openvargs.EventPlatformChannel).Publish(openvargs);
                        }
                        break;
                    // Writes a log entry first and then exports DetailGrid's rows to CSV under the
                    // title Position Tracker.
                    case "4":
                        PositionTrackerModule.WriteLog($"[PositionTracker][匯出CSV] : {DetailGrid.Items?.ToString()}", (int)NLoggerLevel.Info);
                        Common.ExportCsv(DetailGrid, $"Position Tracker");
                        break;
                    case "5": //複製
                        if (pd != null)
                        {
                            // The copied link joins symbol and account with "#:@". For example,
                            // symbol X and account Y give "X#:@Y".
                            var symbol = $"{pd.Symbol}#:@{pd.AccountID}";
                            PositionTrackerModule.RTDService.SetRTDToClipboard(symbol, 2);
                        }
                        break;
                    case "6":
                        // Builds one link for every entry in viewModel.PositionLists, without
                        // filtering. When the list is empty, nothing is sent to the clipboard.
                        List<string> listSymbol = new List<string>();
                        foreach (var item in viewModel.PositionLists)
                        {
                            var symbol = $"{item.Symbol}#:@{item.AccountID}";
                            listSymbol.Add(symbol);
                        }
                        if (listSymbol.Count > 0)
                        {
                            string[] subSymbol = listSymbol.ToArray();
                            PositionTrackerModule.RTDService.SetRTDToClipboard(subSymbol, 2);
                        }
                        break;
                    case "7":
                        // Cases 7, 8, 80 and 12 follow the same pattern: take the pointer's
                        // position relative to the menu item, convert it to screen coordinates,
                        // and open the column settings for the detail, total, subtotal or month
                        // grid in that order.
                        var positions = Mouse.GetPosition(mi);
                        Point point = mi.PointToScreen(positions);

                        ShowSettingWindow(point, DetailGrid);
                        break;
                    case "8":
                        var Positions = Mouse.GetPosition(mi);
                        Point DPoint = mi.PointToScreen(Positions);

                        ShowSettingWindow(DPoint, TotalGrid);
                        break;
                    case "80":
                        var subDataPositions = Mouse.GetPosition(mi);
                        Point subDataPoint = mi.PointToScreen(subDataPositions);
                        ShowSettingWindow(subDataPoint, SubtotalGrid);
                        break;
                    case "11":
                        // The Greeks settings window is created once. The first use sets the main
                        // window as owner, hands it the view model, runs ParamsInit and shows it
                        // modally. Later uses only set Visibility to Visible on the same instance.
                        if (Mwin == null)
                        {
                            Mwin = new MonitorGreeksSetting();
                            Mwin.Owner = Application.Current.MainWindow;
                            Mwin.viewModel = viewModel;
                            Mwin.ParamsInit();
                            Mwin.ShowDialog();
                        }
                        else
                        {
                            Mwin.Visibility = Visibility.Visible;
                        }
                        break;
                    case "12":
                        var MonthPositions = Mouse.GetPosition(mi);
                        Point MonthPoint = mi.PointToScreen(MonthPositions);
                        ShowSettingWindow(MonthPoint, MonthGrid);
                        break;
                    case "13":
                        // Cases 13 and 130 export the total and subtotal grids through
                        // ExportCsvSummary instead of the detail export.
                        PositionTrackerModule.WriteLog($"[PositionTracker][匯出CSV] : {TotalGrid.Items?.ToString()}", (int)NLoggerLevel.Info);
                        Common.ExportCsvSummary(TotalGrid, $"Position Tracker");
                        break;
                    case "130":
                        PositionTrackerModule.WriteLog($"[PositionTracker][匯出CSV] : {SubtotalGrid.Items?.ToString()}", (int)NLoggerLevel.Info);
                        Common.ExportCsvSummary(SubtotalGrid, $"Position Tracker");
                        break;
                    // Requires a selected subtotal row and a non-null m_sumPos. The symbol and
                    // quantity come from m_sumPos, not from the selected item. Lots is the
                    // absolute hedge quantity, so a HedgeQty of -3 opens the flash order box with
                    // 3 lots, and no broker or account is set.
                    case "Hedge":
                        if(SubtotalGrid.SelectedItem==null ||m_sumPos==null)
                            break;                                                 
                        var openArgs = new OpenWidgetEventPlatformArgs(this);
                        openArgs.Symbol = m_sumPos.HedgeSymbol;
                        openArgs.Lots = Math.Abs(m_sumPos.HedgeQty);                                           
                        openArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.FlashOrderBoxView;                       
                        openArgs.SyncSymbol = false;
                        openArgs.SetChannel(EventPlatformChannelEnum.EVENTPLATFORMCHANNEL_TOPIC_DOCKING_TABWIDGET);
                        openArgs.AddNewWindow = true;
                        PositionTrackerModule.EventPlatform.FetchEventPlatform(openArgs.EventPlatformChannel).Publish(openArgs);
                        break;
                    // Clears the hedge product on the selected subtotal row. A selected item that
                    // is not a PositionSummary leaves hpm null, and the resulting exception is
                    // logged by the catch.
                    case "ClearHedgeProduct":
                        if (SubtotalGrid.SelectedItem != null)
                        {
                            PositionSummary hpm = SubtotalGrid.SelectedItem as PositionSummary;
                            // Only option hedge symbols that start with "TC.O" hold a Greeks
                            // subscription. These are unsubscribed under this view's hash code,
                            // and the delta is blanked before type, symbol and quantity are reset.
                            if (hpm.HedgeSymbol.StartsWith("TC.O") && hpm.HedgeSymbolType== "Option")
                            {
                                PositionTrackerModule.QuoteService.UnSubGreeksEx(hpm.HedgeSymbol, this.GetHashCode().ToString(), "");
                                hpm.HedgeSymbolDelta = "";
                            }                        
                            hpm.HedgeSymbolType = "";
                            hpm.HedgeSymbol = "";
                            hpm.HedgeQty = 0;
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                // Adds the line number of the frame that threw to the log message. The line number
                // is 0 when no debug symbols are available.
                var lineNumber = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message + "  " + lineNumber}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Creates a new column settings window for the given grid each time and replaces
        /// setting_win. The window is owned by the window that hosts this control and is shown
        /// modally. The screen point is accepted but is not passed on.
        /// </summary>
        private void ShowSettingWindow(Point point, DataGrid datagrid)
        {
            try
            {
                setting_win = new ColumnSettingWindow(this, datagrid);
                Window mainWindow = Window.GetWindow(this);
                setting_win.Owner = mainWindow;
                setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Builds a settings window for TotalGrid without showing it and calls SetColumnSetting, so
        /// the reordered layout goes through the window's own settings logic. Owner is set the same
        /// way as when the window is shown.
        /// </summary>
        private void TotalGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            setting_win = new ColumnSettingWindow(this, TotalGrid);
            Window mainWindow = Window.GetWindow(this);
            setting_win.Owner = mainWindow;
            setting_win.SetColumnSetting();
        }

        /// <summary>
        /// Same as the TotalGrid reorder handler, but applied to DetailGrid.
        /// </summary>
        private void DetailGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            setting_win = new ColumnSettingWindow(this, DetailGrid);
            Window mainWindow = Window.GetWindow(this);
            setting_win.Owner = mainWindow;
            setting_win.SetColumnSetting();
        }

        /// <summary>
        /// Same as the TotalGrid reorder handler, but applied to MonthGrid.
        /// </summary>
        private void MonthGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            setting_win = new ColumnSettingWindow(this, MonthGrid);
            Window mainWindow = Window.GetWindow(this);
            setting_win.Owner = mainWindow;
            setting_win.SetColumnSetting();
        }

        /// <summary>
        /// Stores the requested font size in FrontSize. No other step happens in this method.
        /// </summary>
        public void ChangeFrontSize(int frontsize)
        {
            this.FrontSize = frontsize;
        }

        /// <summary>
        /// Stores the requested row height in RowHeight. No other step happens in this method.
        /// </summary>
        public void ChangeRowHeight(int rowhight)
        {
            this.RowHeight = rowhight;
        }
        #endregion
        #region UserAccount

        /// <summary>
        /// Applies the Check flags in the static ColumnSettingWindow.colDatas to the visibility of
        /// the grid's text and template columns by matching header text to Name. It then saves the
        /// layout through the Save method that matches the grid. Other column types and columns
        /// with a null header are left unchanged. Only the first matching entry is used for each
        /// column.
        /// </summary>
        public void ModifyColumnSetting(DataGrid datagrid)
        {
            try
            {
                foreach (var item in datagrid.Columns)
                {
                    DataGridTextColumn col = item as DataGridTextColumn;
                    if (col != null)
                    {
                        if (col.Header == null) continue;
                        foreach (var item1 in ColumnSettingWindow.colDatas)
                        {
                            if (col.Header.ToString() == item1.Name)
                            {
                                col.Visibility = item1.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            else if (col.Header.ToString() == "" && item1.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                col.Visibility = item1.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn tcol = item as DataGridTemplateColumn;
                        if (tcol != null)
                        {
                            if (tcol.Header == null) continue;
                            foreach (var item1 in ColumnSettingWindow.colDatas)
                            {
                                if (tcol.Header.ToString() == item1.Name)
                                {
                                    tcol.Visibility = item1.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                else if (tcol.Header.ToString() == "" && item1.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    tcol.Visibility = item1.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }
                // The grid is compared by reference against the four named grids. A grid that is
                // none of them gets the new visibility but is not saved.
                if (datagrid == this.DetailGrid)
                {
                    SaveColumnSetting();
                }
                else if (datagrid == this.TotalGrid)
                {
                    SaveTColumnSetting();
                }
                else if (datagrid == this.SubtotalGrid)
                {
                    SaveSubTColumnSetting();
                }
                else if (datagrid == this.MonthGrid)
                {
                    SaveMColumnSetting();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        #endregion
    }
}
