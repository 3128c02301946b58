/*
 * Shows exercise records from ExerciseStatusViewModel in a grid through a ListCollectionView. The
 * user can cancel one or all cancellable records, re-query, freeze columns, export the visible
 * text columns to CSV, and show, hide or reorder columns. Column visibility, display order and
 * frozen position are kept as comma-separated values in the ExerciseStatus section of
 * UserSetting.ini. They are restored once, on the first Loaded event, visibility before order.
 * User reorders and settings-window changes are written back through SaveColumnSetting, with event
 * handlers detached while positions are set in code.
 */
using ExerciseStatus.ViewModels;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;

namespace ExerciseStatus.Views
{
    /// <summary>
    /// ExerciseStatusView.xaml 的互動邏輯
    /// </summary>
    public partial class ExerciseStatusView : SimpleSymbolWidget
    {
        /// <summary>
        /// Headers listed here are marked hidden when stored visibility flags are padded in
        /// RestoreColumnSetting; it starts with only the empty string, so only columns with an
        /// empty header get a hidden flag.
        /// </summary>
        public List<string> m_listColumnSettingUnShow = new List<string>() { "" };
        public bool m_bIsFirstToDefault = true;
        /// <summary>
        /// All column visibility, order and frozen-column values are read from and written to this
        /// ini file.
        /// </summary>
        public string m_strFile = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Display index of the last right-clicked header or cell, or the restored value from the
        /// ini file; freezing sets FrozenColumnCount to this plus one.
        /// </summary>
        private int frozenColumnIndex = -1;
        private int m_intForzenCountIdx = -1;
        /// <summary>
        /// Loaded can be raised more than once for the same control, so this flag limits menu
        /// creation and layout restore to the first time.
        /// </summary>
        bool isFirstLoad = true;

        private ExerciseStatusViewModel ViewModel;
        /// <summary>
        /// Wraps the view model's record list so the grid binds to a view that can be refreshed
        /// without replacing its source.
        /// </summary>
        private ListCollectionView view ;

        public IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        public ColumnSettingView SettingWindow;

        /// <summary>
        /// The same menu instance is reused; CreateContextMenu clears and refills it.
        /// </summary>
        ContextMenu menu = new ContextMenu();

        #region Constructor

        public ExerciseStatusView()
        {
            InitializeComponent();
        }

        public ExerciseStatusView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            // Relies on DataContext already holding an ExerciseStatusViewModel after
            // InitializeComponent; otherwise ViewModel is null and the next line throws.
            this.ViewModel = this.DataContext as ExerciseStatusViewModel;

            // The view model gets a back-reference to this view before its service events are
            // hooked, and Dispose unhooks those events.
            ViewModel.parent = this;
            ViewModel.SetServiceEvents();

            this.Loaded += ExerciseStatusView_Loaded;
            view = new ListCollectionView(ViewModel.listExerciseDataGrid);
            myDataGrid.ItemsSource = view;
            col_product.Header = Func.GetResource("ExerciseStatus.k38", "品种").ToString();
            col_underlying.Header = Func.GetResource("ExerciseStatus.k39", "标的代码").ToString();
            // The self-close column is removed from the grid, so it is never shown, exported or
            // counted in the saved column lists.
            myDataGrid.Columns.Remove(col_SelfCloseRef);
        }

        #endregion

        #region 交易按鈕權限 
        /// <summary>
        /// Queues the change on this control's dispatcher so it can be called from a non-UI thread;
        /// the buttons update asynchronously, after the call returns.
        /// </summary>
        public void setTradebtnEnable(bool isEnable)
        {
            this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                btn_allcancel.IsEnabled = isEnable;
                btn_query.IsEnabled = isEnable;
            }));
        }
        #endregion

        private void ExerciseStatusView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    try
                    {
                        myDataGrid.ContextMenu = CreateContextMenu();
                        myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;
                        // The display-index handler is detached while stored visibility and order
                        // are applied, so the restore does not trigger SaveColumnSetting midway;
                        // visibility is restored before order.
                        myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                        RestoreColumnSetting();
                        RestoreColumnOrder();
                        myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                }
                if (view != null)
                {
                    // Refresh runs on every Loaded, not only the first, so the grid re-reads the
                    // record list each time the view is shown again.
                    view.Refresh();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        #region Override

        public override string GetSettingString()
        {
            // Returns an empty string; the column layout is stored in the ini file instead of this
            // settings string.
            return "";
        }

        public override void SetSettingString(string setting)
        {
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            
        }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            
        }

        public override void Dispose()
        {
            try
            {
                // Unhooks the service events hooked in the constructor; a failure is logged rather
                // than thrown out of Dispose.
                ViewModel.UnSetServiceEvents();
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        #endregion

        public void ChangeColumnShowHide(System.Collections.ObjectModel.ObservableCollection<ColumnSettingViewModel> colDatas)
        {
            if (colDatas != null)
            {
                ChangeGridVisibleByRecord(colDatas);
            }
            // The notice is sent even when colDatas is null, so listeners are told to restore
            // column settings either way.
            Func.SendMessage(this, Define.MessageType.Notice, null, "ExerciseStatus_RestoreColumnSetting");
        }

        public void ChangeGridVisibleByRecord(System.Collections.ObjectModel.ObservableCollection<ColumnSettingViewModel> colDatas)
        {
            try
            {
                foreach (var col in myDataGrid.Columns)
                {
                    foreach (var colView in colDatas)
                    {
                        // Columns are matched to setting rows by header text, and the first row
                        // with an equal name wins; columns with no matching row keep their current
                        // visibility.
                        if (col.Header.ToString() == colView.Name)
                        {
                            col.Visibility = colView.Check ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                            break;
                        }
                    }
                    // Saving runs once for each grid column, inside the outer loop; the reorder
                    // handler is detached around SetColumnOrder so the save does not re-enter
                    // ExerciseDataColumnReordered.
                    myDataGrid.ColumnReordered -= ExerciseDataColumnReordered;
                    SetColumnOrder();
                    myDataGrid.ColumnReordered += ExerciseDataColumnReordered;
                    SaveColumnSetting();
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                if (sender is DataGrid)
                {
                    // Item 0 is the freeze item added first by CreateContextMenu; its caption
                    // switches to release when any columns are frozen and to freeze otherwise.
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        (myDataGrid.ContextMenu.Items[0] as MenuItem).Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                    }
                    else
                    {
                        (myDataGrid.ContextMenu.Items[0] as MenuItem).Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogErrorMessage, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is RadioButton radioButton)
                {
                    if (radioButton.IsChecked == true)
                    {
                        // The radio button's Tag must hold an integer list type; a non-numeric Tag
                        // makes int.Parse throw, which is logged.
                        ViewModel.ListType = int.Parse(radioButton.Tag.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogErrorMessage, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cancel button's Tag carries the row's ExerciseDataViewModel, which is passed
                // to CancelExercise only after the user confirms.
                ExerciseDataViewModel item = (sender as Button).Tag as ExerciseDataViewModel;

                DialogWindow DialogWindow = new DialogWindow(false);
                DialogWindow.Owner = Window.GetWindow(this);
                DialogWindow.Width = 320;
                DialogWindow.Height = 180;
                DialogWindow.txtBlock1.Text = Func.GetResource("ExerciseStatus.k36", "是否确定取消？").ToString();
                // ShowDialog blocks until the dialog closes; only a true DialogResult counts as
                // confirmation.
                DialogWindow.ShowDialog();
                if (DialogWindow.DialogResult == true)
                {
                    ViewModel.CancelExercise(item);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogErrorMessage, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Btn_query_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.DoQueryExecEtfOptExercise();
        }

        private void btn_allcancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogWindow DialogWindow = new DialogWindow(false);
                DialogWindow.Owner = Window.GetWindow(this);
                DialogWindow.Width = 320;
                DialogWindow.Height = 180;
                DialogWindow.txtBlock1.Text = Func.GetResource("ExerciseStatus.k37", "是否确定全部取消？").ToString();
                DialogWindow.ShowDialog();
                if (DialogWindow.DialogResult == true)
                {
                    // Iterates the grid's Items, which follow the collection view, and cancels
                    // only rows whose BtnEnable is true.
                    foreach (ExerciseDataViewModel i in myDataGrid.Items)
                    {
                        if (i.BtnEnable)
                        {
                            ViewModel.CancelExercise(i);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogErrorMessage, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #region 欄位設定


        private void ExerciseDataColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                var Name = e.Column.SortMemberPath;
                var DisplayIndex = e.Column.DisplayIndex;

                // Detaching prevents nested ColumnReordered calls while the layout is saved and
                // the settings window is updated.
                myDataGrid.ColumnReordered -= ExerciseDataColumnReordered;

                SetColumnOrder();
                SetColumnSetting();

                myDataGrid.ColumnReordered += ExerciseDataColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Reuses the settings window if it is still loaded and otherwise creates a new one, then
        /// refreshes its column list without showing it.
        /// </summary>
        private void SetColumnSetting()
        {
            try
            {
                if (SettingWindow == null || !SettingWindow.IsLoaded)
                {
                    SettingWindow = new ColumnSettingView(this);
                }
                else
                {
                    SettingWindow.parent = this;
                }
                Window window = Window.GetWindow(this);
                SettingWindow.Owner = window;
                SettingWindow.SetColumnSetting();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Only forwards to SaveColumnSetting with saveAnyway set, so a changed layout also sends
        /// the restore-order notice; doSave false makes it do nothing.
        /// </summary>
        private void SetColumnOrder(bool doSave = true)
        {
            try
            {
                if (doSave)
                {
                    SaveColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Builds two comma lists in Columns collection order, covering only template and text
        /// columns: visibility flags (1 visible, 0 hidden) and each column's DisplayIndex. Example:
        /// three columns, the second hidden, displayed in reverse give "1,0,1" and "2,1,0". Each
        /// list is written only if it differs from the stored one.
        /// </summary>
        private void SaveColumnSetting(bool saveAnyway = false)
        {
            try
            {
                var Index = new List<int>();
                var Order = new List<int>();
                foreach (DataGridColumn item in this.myDataGrid.Columns)
                {
                    if (item is DataGridTemplateColumn || item is DataGridTextColumn)
                    {
                        Index.Add(item.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
                        Order.Add(item.DisplayIndex);
                    }
                }

                String sVisible = String.Join(",", Index.ToArray());
                String sDisplay = String.Join(",", Order.ToArray());

                bool bCloumnChg = false;
                string strVisible = String.Empty;
                string strDisplay = String.Empty;

                strVisible = Util.ReadString("ExerciseStatus", "ExerciseStatus_ColumnVisible", "", m_strFile, "utf-8");
                strDisplay = Util.ReadString("ExerciseStatus", "ExerciseStatus_ColumnOrder", "", m_strFile, "utf-8");
                if (strVisible != sVisible)
                {
                    bCloumnChg = true;
                    Util.WriteString("ExerciseStatus", "ExerciseStatus_ColumnVisible", sVisible, m_strFile, "utf-8");
                }
                if (strDisplay != sDisplay)
                {
                    bCloumnChg = true;
                    Util.WriteString("ExerciseStatus", "ExerciseStatus_ColumnOrder", sDisplay, m_strFile, "utf-8");
                }

                // The restore-order notice is sent only when something was written and the caller
                // asked for it; the non-short-circuit & makes no difference since both operands
                // are plain bools.
                if (bCloumnChg & saveAnyway)
                {
                    Func.SendMessage(this, Define.MessageType.Notice, null, "ExerciseStatus_RestoreColumnOrder");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }


        /// <summary>
        /// The stored order lists the display position of each column by collection index. It is
        /// inverted so positions can be assigned in ascending order. Example: "2,0,1" gives
        /// colIndex[2]=0, colIndex[0]=1, colIndex[1]=2. Display 0 then goes to column 1, display 1
        /// to column 2 and display 2 to column 0.
        /// </summary>
        public void RestoreColumnOrder()
        {
            try
            {
                myDataGrid.ColumnReordered -= ExerciseDataColumnReordered;
                string cont = Util.ReadString("ExerciseStatus", "ExerciseStatus_ColumnOrder", "", m_strFile, "utf-8");
                if (cont != "")
                {
                    var conts = cont.Split(new[] { ',' });
                    var colIndex = new int[conts.Length];
                    for (var ii = 0; ii < conts.Length; ii++)
                    {
                        // A stored position that is not a number or is outside the list length
                        // throws here. The exception is logged and the remaining positions are not
                        // applied.
                        colIndex[int.Parse(conts[ii])] = ii;
                    }
                    for (var ii = 0; ii < colIndex.Length; ii++)
                    {
                        myDataGrid.Columns[colIndex[ii]].DisplayIndex = ii;
                    }
                }
                myDataGrid.ColumnReordered += ExerciseDataColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }


        /// <summary>
        /// Reads visibility flags and the frozen index. A stored frozen index of 0 is treated as no
        /// freeze, and any other value n freezes n+1 columns.
        /// </summary>
        public void RestoreColumnSetting()
        {
            try
            {
                string strClmVisible = Util.ReadString("ExerciseStatus", "ExerciseStatus_ColumnVisible", "", m_strFile, "utf-8");
                int.TryParse(Util.ReadString("ExerciseStatus", "ExerciseStatus_FrozenColumn", "0", m_strFile, "utf-8"), out frozenColumnIndex);
                if (frozenColumnIndex != 0)
                {
                    myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                }
                if (strClmVisible != "")
                {
                    List<string> ListTmp = new List<string>(strClmVisible.Split(new[] { ',' }));
                    // When fewer flags are stored than there are columns, one flag per column from
                    // index 1 on is appended after the stored ones. The flag is 1 unless the
                    // header is null or listed in m_listColumnSettingUnShow.
                    if (ListTmp.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i < myDataGrid.Columns.Count; i++)
                        {
                            if (myDataGrid.Columns[i].Header != null && !m_listColumnSettingUnShow.Contains(myDataGrid.Columns[i].Header.ToString()))
                            {
                                ListTmp.Add("1");
                            }
                            else
                            {
                                ListTmp.Add("0");
                            }
                        }
                    }
                    foreach (var col in myDataGrid.Columns)
                    {
                        if (col is DataGridTemplateColumn || col is DataGridTextColumn)
                        {
                            var idx = myDataGrid.Columns.IndexOf(col);
                            // Flags are looked up by the column's collection index; columns beyond
                            // the list's length keep their current visibility.
                            if (ListTmp.Count > idx)
                            {
                                col.Visibility = ListTmp[idx] == "0" ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void myDataGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {


            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                // Walks up the visual tree from the clicked element until it reaches a cell or a
                // column header, or runs out of parents.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null) return;
                if (dep is DataGridColumnHeader)
                {
                    DataGridColumnHeader columnHeader = dep as DataGridColumnHeader;
                    // Records the clicked column's display position, which FrozonColumn later uses
                    // as the last frozen column.
                    frozenColumnIndex = columnHeader.DisplayIndex;
                }
                else if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }


        private void ExportToExcel()
        {
            try
            {
                string strtmpRow = "";
                List<string> ExportList = new List<string>();
                
                

                for (int i = 0; i < myDataGrid.Items.Count; i++)
                {
                    string strTmpItem = "";
                    ExportList.Add(strTmpItem);
                }


                // Walks display positions in order and, for each, finds the visible text column at
                // that position. This builds the header line and appends that column's value to
                // every row, so the CSV follows on-screen order and skips hidden and template
                // columns.
                for (int col = 0; col < myDataGrid.Columns.Count; col++)
                {
                    foreach (var column in myDataGrid.Columns)
                    {
                        var textColumn = column as DataGridTextColumn;
                        if (textColumn != null && textColumn.Visibility == Visibility.Visible)
                        {
                            if (textColumn.DisplayIndex == col)
                            {
                                if (col > 0)
                                {
                                    strtmpRow += ",";
                                }
                                strtmpRow = strtmpRow + textColumn.Header?.ToString();
                                var columnIndex = myDataGrid.Columns.IndexOf(column);
                                for (int i = 0; i < myDataGrid.Items.Count; i++)
                                {
                                    string row = ExportList[i];
                                    if (col > 0)
                                    {
                                        row += ",";
                                    }
                                    var rowData = myDataGrid.Items[i] as ExerciseDataViewModel;
                                    // Values are read by reflection from the row object using the
                                    // column binding's path, so this only resolves a path that
                                    // names a property directly on ExerciseDataViewModel.
                                    var binding = textColumn.Binding as Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string propertyName = binding.Path.Path;
                                        object rowValue = rowData.GetType().GetProperty(propertyName).GetValue(rowData, null);
                                        if (rowValue != null)
                                        {
                                            // Commas are removed so a value cannot split into
                                            // extra CSV fields.
                                            string rowDatatmp = rowValue.ToString().Replace(",", "");
                                            // A value with a leading zero that is not "0" and has
                                            // no dot or colon is written as ="..." so spreadsheet
                                            // programs keep the zeros. For example, 00123 is kept
                                            // with its zeros, while 0.5 and 09:30 are written as
                                            // they are.
                                            if (rowDatatmp.StartsWith("0") && (!rowDatatmp.Contains(".")) && (!rowDatatmp.Contains(":"))&&(rowDatatmp!="0"))
                                            {
                                                row += "=\"" + rowDatatmp + "\"";
                                            }
                                            else
                                            {
                                                row += rowDatatmp;
                                            }
                                        }
                                        else
                                        {
                                            row = row + "";
                                        }
                                    }
                                    else
                                    {
                                        row = row + "";
                                    }

                                    ExportList[i] = row;
                                }
                                break;
                            }
                        }
                    }
                }


                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.Filter = "CSV File|*.csv";
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.Title = Func.GetResource("StrategyPositionModule.Export", "汇出档案").ToString();
                dialog.FileName = Func.GetResource("StrategyPositionModule.Title", "策略持仓").ToString() + ".csv";
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                System.IO.File.WriteAllText(dialog.FileName, strtmpRow.ToString(), Encoding.UTF8);
                string filename = "";
                if (dialog.FileName != "")
                {
                    filename = dialog.FileName;
                }
                else
                {
                    return;
                }
                try
                {
                    // FileMode.Create overwrites the file just written, so the final content is
                    // the header line followed by one line per grid item.
                    var sw = new System.IO.StreamWriter(new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite), Encoding.UTF8);
                    sw.WriteLine(strtmpRow);
                    for (int i = 0; i < ExportList.Count; i++)
                    {
                        sw.WriteLine(ExportList[i]);
                    }
                    sw.Close();
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Rebuilds the shared menu from scratch so repeated calls do not duplicate items. The
        /// freeze item must stay first because the opening handler updates Items[0]. Clicks are
        /// routed by each item's Tag through ItemClick.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            if (menu.Items != null)
            {
                menu.Items.Clear();
            }
            #region 凍結/解除凍結：    
            var menuItem = new MenuItem();
            menuItem.Header = Func.GetResource("TradeReport.k60", "锁定/解锁栏位").ToString();
            menuItem.Tag = "LockColumn";
            menuItem.FontSize = 13;
            menuItem.Click += ItemClick;
            menu.Items.Add(menuItem);
            #endregion

            #region 匯出excel
            var menuItemExcel = new MenuItem();
            menuItemExcel.Header = Func.GetResource("TradeReport.k62", "汇出文件").ToString();
            menuItemExcel.Tag = "ExportExcel";
            menuItemExcel.FontSize = 13;
            menuItemExcel.Click += ItemClick;
            menu.Items.Add(menuItemExcel);
            #endregion

            #region 欄位設定：
            Separator sp = new Separator();
            sp.Tag = "OpenSeparator";
            menu.Items.Add(sp);
            var menuItemSetting = new MenuItem();
            menuItemSetting.Header = Func.GetResource("ColumnSettingWindow.k0100", "栏位设定").ToString();
            menuItemSetting.Tag = "ColumnSetting";
            menuItemSetting.FontSize = 13;
            menuItemSetting.Click += ItemClick;
            menu.Items.Add(menuItemSetting);
            #endregion

            return menu;
        }

        private void ItemClick(object sender, RoutedEventArgs e)
        {
            // The action is queued at Background priority, so it runs after the click handling and
            // higher-priority dispatcher work finish rather than inside the menu click.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        MenuItem menuItem = sender as MenuItem;
                        if (menuItem != null && menuItem.Tag != null)
                        {
                            switch (menuItem.Tag.ToString())
                            {
                                case "ExportExcel":
                                    ExportToExcel();
                                    break;
                                case "ColumnSetting":
                                    ShowSettingWindow();
                                    break;
                                case "LockColumn":
                                    FrozonColumn(menuItem, e);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }
                }));
        }

        private void ShowSettingWindow()
        {
            try
            {
                if (SettingWindow == null || !SettingWindow.IsLoaded)
                {
                    SettingWindow = new ColumnSettingView(this);
                }
                else
                {
                    SettingWindow.parent = this;
                }
                Window window = Window.GetWindow(this);
                SettingWindow.Owner = window;
                SettingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Toggles freezing. Unfreezing sets the count to 0 and resets the stored index to 0, which
        /// RestoreColumnSetting reads as no freeze. Freezing keeps every column up to the last
        /// right-clicked display position fixed; for example, index 2 freezes 3 columns.
        /// </summary>
        private void FrozonColumn(MenuItem menuItem, RoutedEventArgs e)
        {
            try
            {
                if (myDataGrid.FrozenColumnCount > 0)
                {
                    myDataGrid.FrozenColumnCount = 0;
                    frozenColumnIndex = 0;
                }
                else
                {
                    myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                }


                // The frozen index is persisted after each toggle so the next first load restores
                // the same state.
                Util.WriteString("ExerciseStatus", "ExerciseStatus_FrozenColumn", frozenColumnIndex.ToString(), m_strFile, "utf-8");


            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        #endregion

        /// <summary>
        /// CallerMemberName fills strCaller with the calling method's name, so each log line is
        /// tagged with the view and the method that logged it.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName] string strCaller = null)
        {
            ExerciseStatusModule.WriteLog("[ExerciseStatusView][" + strCaller + "]" + strMsg, bIsException);
        }
    }
}
