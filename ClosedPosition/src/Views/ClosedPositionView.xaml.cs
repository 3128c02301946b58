/*
 * Shows closed positions in a DataGrid backed by the ClosedPositionViewModel found in DataContext.
 * The constructor links view and view model and registers for the QueryClosedPositionData_OK
 * message. It also restores the total-row switch from an INI file, adds the summary row to
 * showDatas and builds a ListCollectionView sorted by DisplayName then Product. That message later
 * makes the order service reread one account's data, and Dispose undoes the service and message
 * hookups. Mouse handlers toggle a row's details on click, and header clicks sort through
 * SmartSorter, which keeps IsTopMost rows first and orders numeric text by value.
 */
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using static I4Framework.Define;
using ClosedPosition.ViewModels;
using System.Windows;
using CommonServiceLocator;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using I4Framework.Utilities;
using Puzzle.Predefine.Interfaces.Services;

namespace ClosedPosition.Views
{
    /// <summary>
    /// ClosedPositionView.xaml 的互動邏輯
    /// </summary>
    public partial class ClosedPositionView : SimpleSymbolWidget
    {
        /// <summary>
        /// Base height for the summary row: it gets RowHeight + 5 = 30 when shown and 0 when
        /// hidden.
        /// </summary>
        double RowHeight = 25;
        /// <summary>
        /// The total-row switch is kept here under section ClosedPositionView, key IsShowTotalRow,
        /// so it survives restarts.
        /// </summary>
        string user_setting_file = Prop.AppRootPath + "UserSetting.ini";
        public ClosedPositionViewModel viewModel;

        /// <summary>
        /// Static, so every instance shares it and each new view overwrites it; the constructor
        /// parameter shadows it, hence the class-qualified assignment below.
        /// </summary>
        public static IGobalSetting gobalSetting;
        public ClosedPositionView(IGobalSetting gobalSetting)
        {
            this.InitializeComponent();
            ClosedPositionView.gobalSetting = gobalSetting;
            // DataContext must already hold a ClosedPositionViewModel after InitializeComponent;
            // otherwise viewModel is null and the next line throws.
            viewModel = this.DataContext as ClosedPositionViewModel;
            viewModel.view = this;
            viewModel.SetServiceEvents();
            // The press handler records the row under the pointer and the release handler acts on
            // it, so both must stay wired together.
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;
            // TCoreOrderService sends this with "BrokerID-Account" once it has cleared and refetched that account's closed positions.
            Func.RegisterMessage(this, "QueryClosedPositionData_OK", false);
            // A missing entry reads as the default "1", so the total row shows by default; any
            // other stored value hides it.
            if (Util.ReadString("ClosedPositionView", "IsShowTotalRow", "1", user_setting_file, "utf-8") == "1")
            {
                viewModel.IsShowTotalRow = true;
                menuItem_IsShowTotalRow.IsChecked = true;
            }
            else
            {
                viewModel.IsShowTotalRow = false;
                menuItem_IsShowTotalRow.IsChecked = false;

            }

            // The summary row lives in the same collection as the data rows; hiding it sets its
            // height to 0 rather than removing it.
            viewModel.showDatas.Add((ShowClosedPositionData)viewModel.summaryData);
            if (!viewModel.IsShowTotalRow)
            {
                viewModel.summaryData.RowHeight = 0;
            }
            else
            {
                viewModel.summaryData.RowHeight = RowHeight + 5;
            }

            // Sort keys apply in order: rows with equal DisplayName are ordered by Product.
            viewModel.listView = new ListCollectionView(viewModel.showDatas);
            viewModel.listView.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            viewModel.listView.SortDescriptions.Add(new SortDescription("Product", ListSortDirection.Ascending));
        }

        public override void Dispose()
        {
            // Unhooking the view model and dropping message registrations stops this view from
            // receiving QueryClosedPositionData_OK after it is gone.
            viewModel.UnSetServiceEvents();
            Func.UnRegisterAllMessage(this);
        }

        public override string GetSettingString()
        {
            // Nothing is saved through the framework; the total-row switch is saved to the INI
            // file instead.
            return "";
        }

        public override void SetSettingString(string setting)
        {
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        /// <summary>The account's closed positions were refetched: read them again from the order service's store.</summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Splits at the first dash: "9A-7788" gives IndexOf 2, broker "9A", account "7788";
            // "A-B-C" gives "A" and "B-C". A leading dash (index 0) or no dash is ignored.
            string accountMask = MsgData as string;
            if (Group as string == "QueryClosedPositionData_OK" && accountMask != null && accountMask.IndexOf('-') > 0)
            {
                int idx = accountMask.IndexOf('-');
                ClosedPositionModule.OrderService.QueryClosedPositionData(accountMask.Substring(0, idx), accountMask.Substring(idx + 1), "", false);
            }
        }

        #region Event
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            viewModel.DoQuery(true);
        }
        /// <summary>
        /// Only the value 0 lets a click toggle row details; any other value makes the click do
        /// nothing.
        /// </summary>
        public int showDetailType = 0;
        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Finds the DataGridRow under the press point, relative to myDataGrid; it is null when
            // the press was not on a row.
            rowobj = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }
        DataGridRow rowobj;
        private void myDataGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Walks up the visual tree from the clicked element until it meets a cell or a
                // column header; reaching the root leaves dep null.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                // Releasing outside any cell, or on a header, clears the selection.
                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridCell)
                {
                    // Reads the selected item, while the toggle below acts on the row recorded at
                    // press time.
                    ShowClosedPositionData data = myDataGrid.SelectedItem as ShowClosedPositionData;
                    if (data != null)
                    {
                        // Rows flagged IsTopMost never open details.
                        if (data.IsTopMost)
                        {
                            return;
                        }
                        if (rowobj == null)
                        {
                            return;
                        }
                        if (showDetailType == 0)
                        {
                            // Each qualifying click flips the row between Visible and Collapsed
                            // details.
                            if (rowobj.DetailsVisibility == Visibility.Visible)
                            {
                                rowobj.DetailsVisibility = Visibility.Collapsed;
                            }
                            else
                            {
                                rowobj.DetailsVisibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Errors are logged with message and stack trace instead of reaching the UI.
                Func.SystemLogger(LogStatus.LOG_ERROR, this, new[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }


        /// <summary>
        /// Hides text and template columns whose header is null, empty or "NULLCOL"; other column
        /// kinds are left as they are. The sender must be a DataGrid.
        /// </summary>
        private void myDataGrid2_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (DataGridColumn col in (sender as DataGrid).Columns)
            {
                if (col as DataGridTextColumn != null)
                {
                    DataGridTextColumn col2 = col as DataGridTextColumn;
                    if (col2.Header == null)
                    {
                        col2.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        if (col2.Header.ToString() == "" || col2.Header.ToString() == "NULLCOL")
                        {
                            col2.Visibility = Visibility.Collapsed;

                        }
                    }
                }
                if (col as DataGridTemplateColumn != null)
                {
                    DataGridTemplateColumn col2 = col as DataGridTemplateColumn;
                    if (col2.Header == null)
                    {
                        col2.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        if (col2.Header.ToString() == "" || col2.Header.ToString() == "NULLCOL")
                        {
                            col2.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        private void IsShowTotalRowButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is flipped and written back as "1" or "0", so the constructor restores
                // the same choice next time.
                viewModel.IsShowTotalRow = !viewModel.IsShowTotalRow;
                Util.WriteString("ClosedPositionView", "IsShowTotalRow", viewModel.IsShowTotalRow ? "1" : "0", user_setting_file, "utf-8");


                if (viewModel.IsShowTotalRow)
                {
                    // Height 30 shows the summary row and 0 hides it, matching the constructor's
                    // rule.
                    viewModel.summaryData.RowHeight = RowHeight + 5;
                }
                else
                {
                    viewModel.summaryData.RowHeight = 0;
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(LogStatus.LOG_ERROR, this, new[] { exp.Message + Environment.NewLine + exp.StackTrace });
            }
        }

        /// <summary>
        /// Comparer assigned to ListCollectionView.CustomSort; it reads each row's value by column
        /// name through the row's indexer.
        /// </summary>
        public class SmartSorter : System.Collections.IComparer
        {
            private string _colName;

            public ListSortDirection _direction { get; private set; }
            public SmartSorter(ListSortDirection direction, string colName)
            {
                _direction = direction;
                _colName = colName;
            }
            public int Compare(object x, object y)
            {
                ShowClosedPositionData row1 = x as ShowClosedPositionData;
                ShowClosedPositionData row2 = y as ShowClosedPositionData;

                // IsTopMost rows go first in both directions.
                if (row1.IsTopMost)
                {
                    return -1;
                }

                if (row2.IsTopMost)
                {
                    return 1;
                }

                // Null values sort before non-null ones, whatever the direction.
                if (row1[_colName] == null)
                    return -1;
                if (row2[_colName] == null)
                    return 1;
                string str1 = row1[_colName].ToString();
                string str2 = row2[_colName].ToString();
                decimal decimal1;
                // When neither value parses, the strings are compared directly. When either
                // parses, the values are compared as decimals: "9" and "10" give 9 before 10,
                // where the strings would put "10" first. A value that fails to parse counts as 0,
                // so "abc" against "5" compares 0 with 5.
                bool firstIsNumber = decimal.TryParse(str1, out decimal1);
                decimal decimal2;
                bool secondIsNumber = decimal.TryParse(str2, out decimal2);
                if (!firstIsNumber && !secondIsNumber)
                {
                    if (_direction == ListSortDirection.Ascending)
                    {
                        return str1.CompareTo(str2);
                    }
                    else
                    {
                        return str2.CompareTo(str1);
                    }
                }

                if (_direction == ListSortDirection.Ascending)
                {
                    return decimal1.CompareTo(decimal2);
                }
                else
                {
                    return decimal2.CompareTo(decimal1);
                }




            }
        }

        private void myDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's built-in sort, so only SmartSort
            // orders the rows.
            e.Handled = true;
            SmartSort(sender, e.Column);
        }

        private void SmartSort(object sender, DataGridColumn column)
        {
            try
            {
                // A column that was never sorted (null) or was Descending becomes Ascending, and
                // Ascending becomes Descending. Any exception, such as the default view not being
                // a ListCollectionView, is ignored and the previous order stays.
                column.SortDirection = column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                (CollectionViewSource.GetDefaultView((sender as DataGrid).ItemsSource) as ListCollectionView).CustomSort = new SmartSorter((ListSortDirection)column.SortDirection, column.SortMemberPath);
            }
            catch (Exception) { }
        }
        #endregion

    }
}
