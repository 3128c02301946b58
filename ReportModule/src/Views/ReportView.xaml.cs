/*
 * Hosts a WPF order report grid and connects a ReportViewModel, taken from the DataContext, to
 * toolbar buttons, a context menu, row expanders and column layout handling. Column visibility and
 * display order are saved to an INI file as two comma-separated lists under a section chosen by
 * sessionKey. They are restored once on the first Loaded event and again whenever the restore
 * framework message arrives. Account filters arrive from the event platform that SetChannelId
 * subscribes to, and filter settings travel through the IMasterWidget setting string as JSON. The
 * visible columns can be exported to CSV in display order, and the context menu can also freeze
 * columns up to the last right-clicked column.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json.Linq;
using Predefine.Utilities;
using Prism.Interactivity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using ReportModule.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TCoreAPI;

namespace ReportModule.Views
{
    /// <summary>
    /// ReportView.xaml 的互動邏輯
    /// </summary>
    public partial class ReportView : UserControl, IMasterWidget, IDisposable, IChannelObject, IWidget
    {
        /// <summary>
        /// Host window handed in by SetMdiWindow and returned by MdiWindow; nothing else in this
        /// class reads it.
        /// </summary>
        private IMdiWindow _mdiWindow;
        /// <summary>
        /// Random GUID made in the constructor and copied to the view model, so both share one id.
        /// </summary>
        public string ServiceGUID { get; }
        /// <summary>
        /// Taken from the DataContext in the constructor; most handlers call it without a null
        /// check, so the DataContext must be a ReportViewModel before construction finishes.
        /// </summary>
        private ViewModels.ReportViewModel viewModel;
        /// <summary>
        /// Number of columns to freeze, set by a right-click to the clicked column's DisplayIndex
        /// plus one; -1 means no column was recorded.
        /// </summary>
        int _FrozenColumnIdx = -1;

        /// <summary>
        /// log interface
        /// </summary>
        private static readonly ICommonLogs commonLogs = ReportModule.CommonLogs;

        #region show all filled button
        /// <summary>
        /// Registered with a default of false and one-way binding unless a binding asks for
        /// two-way.
        /// </summary>
        public static readonly DependencyProperty ShowEyeBlinkColumnProperty =
            DependencyProperty.Register(
                    "ShowEyeBlinkColumn",
                    typeof(bool),
                    typeof(ReportView),
                    new FrameworkPropertyMetadata
                    {
                        DefaultValue = false,
                        BindsTwoWayByDefault = false
                    }
            );
        public bool ShowEyeBlinkColumn
        {
            get { return (bool)GetValue(ShowEyeBlinkColumnProperty); }
            set { SetValue(ShowEyeBlinkColumnProperty, value); }
        }
        #endregion

        #region export function
        /// <summary>
        /// Builds the whole CSV in memory before asking for a file name, so a cancelled dialog just
        /// discards it. The outer loop walks display positions 0, 1, 2 and so on, and the inner
        /// loop finds the column at that position, so the file follows the order the user sees, not
        /// the declaration order. Each emitted column appends one field to the header and to every
        /// row string.
        /// </summary>
        private void ExportToExcel()
        {
            try
            {
                string header = "";
                // One string per grid item, filled column by column; index i always matches
                // datagrid.Items[i].
                List<string> contextList = new List<string>();
                for (int i = 0; i < datagrid.Items.Count; i++)
                {
                    string rowStr = "";
                    contextList.Add(rowStr);
                }

                // Becomes true once a column has been emitted; from then on every header entry and
                // row field is preceded by a comma, so the first field has none.
                bool bIsFirst = false;
                for (int cou = 0; cou < datagrid.Columns.Count; cou++)
                {
                    foreach (var item in datagrid.Columns)
                    {
                        if (item is DataGridTextColumn)
                        {
                            DataGridTextColumn column = item as DataGridTextColumn;
                            if (column.Header != null)
                            {
                                // Hidden columns, columns at another display position and columns
                                // with an empty header text are skipped here, so they produce
                                // neither a header entry nor a field.
                                if (column.Visibility != Visibility.Visible
                                    || column.DisplayIndex != cou
                                    || string.IsNullOrEmpty(column.Header.ToString()))
                                {
                                    continue;
                                }
                                for (int i = 0; i < datagrid.Items.Count; i++)
                                {
                                    string rowStr = contextList[i];
                                    if (bIsFirst)
                                    {
                                        rowStr += ',';
                                    }
                                    // Each item is read as ReportData, and the binding path is
                                    // used as a property name looked up by reflection, so only a
                                    // single-property path yields a value. A path that is not a
                                    // property of the row makes GetProperty return null, and the
                                    // exception that follows ends the export through the catch
                                    // below.
                                    var rowItem = datagrid.Items[i] as ReportData;
                                    Binding binding = column.Binding as Binding;
                                    // A column without a Binding still gets its separator, leaving
                                    // an empty field for that row.
                                    if (binding != null && binding.Path != null)
                                    {
                                        string field = binding.Path.Path;
                                        object value = rowItem.GetType().GetProperty(field).GetValue(rowItem, null);
                                        if (value != null)
                                        {
                                            // Commas are removed rather than quoted, so a value
                                            // such as 1,234.5 is written as 1234.5 and cannot
                                            // split the field; CRLF pairs are removed to keep each
                                            // record on one line.
                                            string cellStr = value.ToString().Replace(",", "");
                                            cellStr = cellStr.Replace("\r\n", "");
                                            rowStr += cellStr;
                                        }
                                    }
                                    contextList[i] = rowStr;
                                }
                                if (bIsFirst)
                                {
                                    header += ',';
                                }
                                else
                                {
                                    bIsFirst = true;
                                }
                                header += column.Header?.ToString();
                                // Only one column holds a given DisplayIndex, so the search for
                                // this position stops at the first match.
                                break;
                            }
                        }
                        else if (item is DataGridTemplateColumn)
                        {
                            DataGridTemplateColumn column = item as DataGridTemplateColumn;
                            // Template columns have no single binding to read, so their cells are
                            // not exported. Unlike text columns, an empty header string is not
                            // skipped here.
                            if (column.Header != null
                             && column.Visibility == Visibility.Visible
                             && column.DisplayIndex == cou)
                            {
                                // A visible template column adds its header and an empty field to
                                // every row. Its separator depends on bIsFirst, like a text column.
                                if (bIsFirst)
                                {
                                    header += ',';
                                }
                                header += column.Header?.ToString();
                                for (int i = 0; i < datagrid.Items.Count; i++)
                                {
                                    string rowStr = contextList[i];
                                    if (bIsFirst)
                                    {
                                        rowStr += ',';
                                    }
                                    contextList[i] = rowStr;
                                }
                                bIsFirst = true;

                                break;
                            }
                        }
                    }
                }



                // The dialog starts in the user's Personal folder with OrderReport.csv as the
                // suggested name; ShowDialog returns false or null when cancelled.
                Microsoft.Win32.SaveFileDialog openFileDialog = new Microsoft.Win32.SaveFileDialog()
                {
                    Filter = "CSV File|*.csv",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Title = Func.GetResource("FilledReportModule.ExportExcel", "Report").ToString(),
                    FileName = "OrderReport.csv",
                };
                if (openFileDialog.ShowDialog() != true)
                {
                    return;
                }

                // FileMode.Create overwrites an existing file of the same name, and a StreamWriter
                // using Encoding.UTF8 writes a UTF-8 byte order mark first.
                StreamWriter writer = new StreamWriter(new FileStream(openFileDialog.FileName, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);

                // The header line comes first, then one line per grid item in the grid's item
                // order.
                writer.WriteLine(header);
                for (int i = 0; i < contextList.Count; i++)
                {
                    writer.WriteLine(contextList[i]);
                }
                writer.Close();
            }
            catch (Exception ex)
            {
                // Any failure in building or writing the file is logged and not rethrown.
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 575, "ExportToExcel", @"C:\Projects\Widgets\ReportModule\Views\ReportView.xaml.cs");
            }
        }
        #endregion export function

        public IEventPlatform PositionTrackerEventPlatform;
        /// <summary>
        /// Channel this view listens on. It is Guid.Empty until the constructor calls SetChannelId,
        /// and OnEventPlatformMessage compares it with each incoming message's Guid.
        /// </summary>
        private Guid channel = Guid.Empty;
        /// <summary>
        /// Platform currently subscribed by SetChannelId, kept so the handler can be removed on
        /// re-subscribe and in Dispose.
        /// </summary>
        private IEventPlatform eventPlatform;
        private IEventPlatform eventPlatformFilterAccount;
        /// <summary>
        /// Captured from the constructing thread in the constructor.
        /// </summary>
        public SynchronizationContext sync;
        /// <summary>
        /// INI section for the column settings. On first load it switches to
        /// "ReportModule_TQuoteOrderBox" when the Tag enables count or account filtering, which
        /// also lets SetSettingString proceed.
        /// </summary>
        public string sessionKey = "ReportModule";
        /// <summary>
        /// INI file under the application root that holds both column setting keys.
        /// </summary>
        string m_strFile = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Last account list seen by FilterAccount, joined with spaces, used to drop repeated
        /// messages.
        /// </summary>
        string m_obj = null;
        /// <summary>
        /// Column settings window, reused while it is still loaded and otherwise recreated by the
        /// menu and column reorder handlers.
        /// </summary>
        public ColumnSettingWindow win;
        /// <summary>
        /// Guards the one-time setup in ReportView_Loaded, since Loaded fires again each time the
        /// control is put back into a visual tree.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Applies the Check state of each entry in ColumnSettingWindow.colDatas to the column
        /// whose header text equals the entry's Name, then saves the layout. Columns with no
        /// matching entry or with a null header keep their current visibility. When several entries
        /// share a name, the first one wins.
        /// </summary>
        public void ModifyColumnSetting(System.Windows.Controls.DataGrid datagrid)
        {

            try
            {
                foreach (var item in datagrid.Columns)
                {
                    if (item is DataGridTextColumn)
                    {
                        DataGridTextColumn column = item as DataGridTextColumn;
                        if (column.Header != null)
                        {
                            foreach (var col in ColumnSettingWindow.colDatas)
                            {
                                if (column.Header.ToString() == col.Name)
                                {
                                    column.Visibility = col.Check ?
                                        Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                    else if (item
                        is DataGridTemplateColumn)
                    {
                        DataGridTemplateColumn column = item as DataGridTemplateColumn;
                        if (column.Header != null)
                        {
                            foreach (var col in ColumnSettingWindow.colDatas)
                            {
                                if (column.Header.ToString() == col.Name)
                                {
                                    column.Visibility = col.Check ?
                                        Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Saving here means the INI file already holds the new visibility by the time the
                // restore message is sent after this call.
                SaveColumnSetting();
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }

        }
        #region Save & Restore Column Setting

        /// <summary>
        /// Writes two parallel comma lists in Columns collection order: visibility as 1 or 0, and
        /// DisplayIndex. For three columns where the second is hidden and the third was dragged to
        /// the front, the values are "1,0,1" and "1,2,0". Only text and template columns are
        /// recorded, and RestoreColumnSetting reads the positions back against the Columns
        /// collection.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {

                List<int> colVisiblity = new List<int>();
                List<int> colIdx = new List<int>();
                foreach (var item in datagrid.Columns)
                {
                    if (item is DataGridTextColumn)
                    {
                        DataGridTextColumn column = item as DataGridTextColumn;
                        {
                            colVisiblity.Add(column.Visibility == Visibility.Visible ? 1 : 0);
                            colIdx.Add(column.DisplayIndex);
                        }
                    }
                    else if (item is DataGridTemplateColumn)
                    {
                        DataGridTemplateColumn column = item as DataGridTemplateColumn;
                        {
                            colVisiblity.Add(column.Visibility == Visibility.Visible ? 1 : 0);
                            colIdx.Add(column.DisplayIndex);
                        }
                    }
                }
                Util.WriteString(sessionKey, "Report_DetailColumnVisible", String.Join(",", colVisiblity.ToArray()), m_strFile, "utf-8");
                Util.WriteString(sessionKey, "Report_DetailColumnIndex", String.Join(",", colIdx.ToArray()), m_strFile, "utf-8");

            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Reads the two lists written by SaveColumnSetting from the current sessionKey section. An
        /// empty visibility value leaves visibility as it is, and an empty index value leaves the
        /// order as it is.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string colVisible = Util.ReadString(sessionKey, "Report_DetailColumnVisible", "", m_strFile, "utf-8", 1024);
                string colIdx = Util.ReadString(sessionKey, "Report_DetailColumnIndex", "", m_strFile, "utf-8", 1024);
                if (colVisible != "")
                {
                    string[] vis = colVisible.Split(',');
                    List<string> items = new List<string>(vis);
                    // When the grid has more columns than were saved, the extra ones are padded in
                    // as hidden and placed after the saved ones. With 3 saved entries and 5
                    // columns, two "0" values are added and ",3,4" is appended to the index list,
                    // because vis.Length - 1 + i gives 3 and then 4.
                    if (items.Count < datagrid.Columns.Count)
                    {
                        for (int i = 1; i <= datagrid.Columns.Count - vis.Length; i++)
                        {
                            items.Add("0");
                            colIdx = colIdx + "," + (vis.Length - 1 + i);
                        }
                    }

                    // Visibility is applied only to text columns, by their position in Columns,
                    // which matches the order SaveColumnSetting wrote; template columns keep their
                    // current visibility.
                    foreach (var item in datagrid.Columns)
                    {
                        if (item is DataGridTextColumn)
                        {
                            DataGridTextColumn column = item as DataGridTextColumn;
                            int columnIdx = datagrid.Columns.IndexOf(column);
                            if (items.Count > columnIdx)
                            {
                                if (items[columnIdx] == "0")
                                {
                                    column.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    column.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                //Order
                if (colIdx != "")
                {
                    // Inverts the saved list from column-to-position into position-to-column. The
                    // saved value "2,0,1" puts column 0 at position 2, column 1 at 0 and column 2
                    // at 1, so idx becomes [1, 2, 0].
                    string[] idxarray = colIdx.Split(',');
                    int[] idx = new int[idxarray.Length];
                    for (int i = 0; i < idxarray.Length; i++)
                    {
                        idx[int.Parse(idxarray[i])] = i;
                    }

                    // Positions are assigned from 0 upward. A DisplayIndex change shifts only the
                    // columns from the target position onward, so filling the lowest position
                    // first leaves every column already placed undisturbed. With idx [1, 2, 0],
                    // column 1 goes to 0, column 2 to 1 and column 0 to 2.
                    for (int i = 0; i < idx.Length; i++)
                    {
                        if (datagrid.Columns.Count > idx[i])
                        {
                            datagrid.Columns[idx[i]].DisplayIndex = i;
                        }
                    }
                }
                // Subscribed only after the reorder, so the moves made above do not trigger
                // SaveColumnSetting part-way through.
                datagrid.ColumnDisplayIndexChanged += Datagrid_ColumnDisplayIndexChanged;
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }

        }

        /// <summary>
        /// Persists the layout after every column move, whether it comes from dragging or from
        /// code.
        /// </summary>
        private void Datagrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }


        #endregion Save & Restore Column Setting

        /// <summary>
        /// InitializeComponent runs first because the view model is read from the DataContext and
        /// named elements are used right after it. The view model receives a back-reference to this
        /// view and SetService is called before any handler can fire. Column removal, Tag flags and
        /// the first layout restore are left to ReportView_Loaded.
        /// </summary>
        public ReportView()
        {
            ServiceGUID = Guid.NewGuid().ToString();
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(ReportView_Loaded);

            sync = SynchronizationContext.Current;
            ViewModels.ReportViewModel st = this.DataContext as ViewModels.ReportViewModel;
            if (st != null)
            {
                st.ServiceGUID = this.ServiceGUID;
            }
            // Unlike the check above, this line requires a ReportViewModel; any other DataContext
            // throws here and construction fails.
            viewModel = (this.DataContext as ViewModels.ReportViewModel);
            viewModel.view = this;
            viewModel.SetService();

            btn_allChase.Content = Func.GetResource("ReportModule.AllChase", "全部追价").ToString();
            text_chaseTick.Text = Func.GetResource("ReportModule.ChaseTick", "追价Tick").ToString();
            btn_reload.Content = Func.GetResource("ReportModule.Reload", "重新查询").ToString();
            text_reload.Text = Func.GetResource("ReportModule.Loading", "正在取得报单资料").ToString();
            radiButton_allChase.Content = Func.GetResource("ReportModule.AllChase", "全部追价").ToString();

            col_accountName.Header = Func.GetResource("ReportModule.AccountName", "名称").ToString();
            // The reload button is made visible only when the global value EnableReQueryOrder is
            // "1"; otherwise it keeps its markup visibility.
            if (Func.GetAppGlobalPermanentData("EnableReQueryOrder", "0", false) == "1")
            {
                btn_reload.Visibility = Visibility.Visible;
            }

            // The first message name ends with this instance's hash code, so only this view reacts
            // to its own column settings. The restore message name is the same for every instance.
            Func.RegisterMessage(this, "ReportModule_ChangeColumnShowHide" + GetHashCode().ToString(), false);
            Func.RegisterMessage(this, "ReportModule_RestoreColumnSetting", false);

            col_ContractName.Header = Func.GetResource("ReportModule.ContractName", "合约名称").ToString();
            text_showReportCount.Text = Func.GetResource("ReportModule.ShowReportCount", "最近N笔委托").ToString();
            cbitem_all.Content = Func.GetResource("ReportModule.All", "全部").ToString();

            // The channel is still Guid.Empty at this point, so the view always subscribes to the
            // channel that TryGetChannel finds for this control.
            if (channel == Guid.Empty)
            {
                SetChannelId(Predefine.Utilities.ExtensionMethods.TryGetChannel(this));
            }

            // Seeds the INI file from the application-wide properties. A value is copied only when
            // the INI entry under sessionKey is empty, so an existing INI setting always wins. At
            // this point sessionKey is still "ReportModule", so seeding never writes to the
            // TQuoteOrderBox section.
            string columnVisibility = Func.GetAppCommonProperty("Report_DetailColumnVisible", "").ToString();
            string columnIdx = Func.GetAppCommonProperty("Report_DetailColumnIndex", "").ToString();
            string colVisible = Util.ReadString(sessionKey, "Report_DetailColumnVisible", "", m_strFile, "utf-8", 1024);
            string colIdx = Util.ReadString(sessionKey, "Report_DetailColumnIndex", "", m_strFile, "utf-8", 1024);

            if (string.IsNullOrEmpty(colVisible))
            {
                if (!string.IsNullOrEmpty(columnVisibility))
                {
                    Util.WriteString(sessionKey, "Report_DetailColumnVisible", columnVisibility, m_strFile, "utf-8");
                }
            }
            if (string.IsNullOrEmpty(colIdx))
            {
                if (!string.IsNullOrEmpty(columnIdx))
                {
                    Util.WriteString(sessionKey, "Report_DetailColumnIndex", columnIdx, m_strFile, "utf-8");
                }
            }
        }

        /// <summary>
        /// Handles the two registered messages. The per-instance message applies and saves the new
        /// visibility, then sends the restore message so that each view registered for it, this one
        /// included, re-reads the saved layout. Exceptions are swallowed without logging.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "ReportModule_ChangeColumnShowHide" + GetHashCode().ToString())
                {

                    ModifyColumnSetting(datagrid);
                    Func.SendMessage(this, MessageType.ExecuteFunction, null, "ReportModule_RestoreColumnSetting");
                }
                else
                    if (Group.ToString() == "ReportModule_RestoreColumnSetting")
                {
                    RestoreColumnSetting();
                }
            }
            catch
            {

            }
        }

        public void OnFloatingWindowFirstShow(object parameter)
        {
        }

        // IMasterWidget
        public void SetCompositeGroupID(string groupServiceID)
        {
            // Forwards the group id to the view model and is ignored when the DataContext is not a
            // ReportViewModel.
            var vm = this.DataContext as ViewModels.ReportViewModel;
            if (vm != null)
            {
                vm.GroupServiceGUID = groupServiceID;
            }
        }

        private void DataGrid_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
        }

        /// <summary>
        /// Detaches the event platform handler and all framework messages before disposing the view
        /// model those handlers call. Errors are logged, not rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (eventPlatform != null)
                {
                    eventPlatform.Unsubscribe(OnEventPlatformMessage);
                }
                Func.UnRegisterAllMessage(this);
                viewModel.Dispose();
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Records which column a right-click hit, for the Lock menu item. The loop climbs the
        /// visual tree from the clicked element until it reaches a cell or a column header; clicks
        /// anywhere else leave -1. Right-clicking the header at display position 2 stores 3, so
        /// Lock then freezes positions 0 to 2.
        /// </summary>
        private void DataGrid_MouseRightClick(object sender, MouseButtonEventArgs e)
        {
            _FrozenColumnIdx = -1;
            DependencyObject source = (DependencyObject)e.OriginalSource;
            while (source != null && !(source is DataGridCell) && !(source is DataGridColumnHeader))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            if (source == null)
            {
                return;
            }
            if (source is DataGridColumnHeader)
            {
                DataGridColumnHeader columnHeader = source as DataGridColumnHeader;
                // A header without a Column leaves the value at -1.
                if (columnHeader.Column != null)
                {
                    _FrozenColumnIdx = columnHeader.Column.DisplayIndex + 1;
                }
            }
            else if (source is DataGridCell)
            {
                DataGridCell cell = source as DataGridCell;
                _FrozenColumnIdx = cell.Column.DisplayIndex + 1;
            }
        }

        #region menu click event
        /// <summary>
        /// The menu item's Tag selects the action: 1 exports CSV, 2 opens column settings, 3
        /// toggles freezing and 4 calls Reflash on the view model. A Tag that is not an integer
        /// makes int.Parse throw, and this handler does not catch it.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            switch (int.Parse(menuItem.Tag.ToString()))
            {
                case 1:
                    ExportToExcel();
                    break;
                case 2:
                    {
                        Point p = Mouse.GetPosition(menuItem);
                        Point p2 = menuItem.PointToScreen(p);

                        // The settings window is reused while it is loaded, otherwise a new one is
                        // made for this grid. ShowDialog blocks until it closes, with this view's
                        // window as its owner.
                        if (win == null || !win.IsLoaded)
                        {
                            win = new ColumnSettingWindow(this, datagrid);
                        }
                        else
                        {
                            win.parent = this;
                        }
                        var window = Window.GetWindow(this);
                        win.Owner = window;
                        win.ShowDialog();
                        break;
                    }
                case 3:
                    {
                        // A frozen grid is unfrozen and the menu text reverts to Lock. Otherwise
                        // the grid freezes through the last right-clicked column and the text
                        // becomes Unlock; with no recorded column (-1), nothing changes.
                        if (datagrid.FrozenColumnCount > 0)
                        {
                            menuItem.Header = Func.GetResource("FilledReportModule.LockColumn", "Lock").ToString();
                            datagrid.FrozenColumnCount = 0;
                        }
                        else
                        {
                            int colIdx = _FrozenColumnIdx;
                            if (colIdx > 0)
                            {
                                menuItem.Header = Func.GetResource("FilledReportModule.UnlockColumn", "Unlock").ToString();
                                datagrid.FrozenColumnCount = colIdx;
                            }
                        }
                        // Reset so that a later Lock needs a fresh right-click.
                        _FrozenColumnIdx = -1;
                        break;
                    }
                case 4:
                    {
                        if (viewModel != null)
                        {
                            viewModel.Reflash();
                        }
                        break;
                    }
            }
        }
        #endregion menu click event

        private void datagrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Every row checkbox click asks the view model to run SetCancelButtonEnable again.
            viewModel.SetCancelButtonEnable();
        }

        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The toggle's Tag carries the row's ReportData. A null Tag or one that is not
                // ReportData does nothing, because ExpandReport ignores null.
                ToggleButton tgbEmployee = sender as ToggleButton;
                if (tgbEmployee.Tag != null)
                {
                    ReportData rd = tgbEmployee.Tag as ReportData;
                    ExpandReport(rd);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 846, "Expander_Click", @"C:\Projects\Widgets\ReportModule\Views\ReportView.xaml.cs");
            }
        }

        /// <summary>
        /// Runs the show or hide on a new thread so the UI thread is not blocked; the row's
        /// bIsExpanded value, read on that thread, decides which call is made. Errors are logged
        /// inside the thread because an exception left unhandled on a Thread ends the process.
        /// </summary>
        private void ExpandReport(ReportData rd)
        {
            if (rd != null)
            {
                new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        if (rd.bIsExpanded)
                        {
                            viewModel.ShowSubReport(true, rd, null);
                        }
                        else
                        {
                            viewModel.HideSubReprot(rd, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 878, "ExpandReport", @"C:\Projects\Widgets\ReportModule\Views\ReportView.xaml.cs");
                    }
                })).Start();
            }
        }
        /// <summary>
        /// Flips bIsExpandedAll and applies it to every parent-order row, setting each row's
        /// bIsExpanded before showing or hiding its sub-report. All rows are handled on one new
        /// thread, and rows of other GroupOrderType values are left alone.
        /// </summary>
        private void Expander_Click_All(object sender, RoutedEventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    viewModel.bIsExpandedAll = !viewModel.bIsExpandedAll;
                    foreach (var rd in viewModel.reportDatas)
                    {
                        if (rd.GroupOrderType == GroupOrderType.ParentOrder)
                        {
                            rd.bIsExpanded = viewModel.bIsExpandedAll;
                            if (rd.bIsExpanded)
                            {
                                viewModel.ShowSubReport(true, rd, null);
                            }
                            else
                            {
                                viewModel.HideSubReprot(rd, null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 976, "Expander_Click_All", @"C:\Projects\Widgets\ReportModule\Views\ReportView.xaml.cs");
                }
            })).Start();
        }
        /// <summary>
        /// The flag is toggled before ShowOrHideEyes is called, so the view model acts on the new
        /// value.
        /// </summary>
        private void ShowAllFilled_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                viewModel.bIsShowAllFill = !viewModel.bIsShowAllFill;
                viewModel.ShowOrHideEyes();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 994, "ShowAllFilled_Click", @"C:\Projects\Widgets\ReportModule\Views\ReportView.xaml.cs");
            }
        }

        private void datagrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }



        /// <summary>
        /// After a drag reorder, makes sure a settings window exists for this grid and calls its
        /// SetColumnSetting; the window is not shown here.
        /// </summary>
        private void datagrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                if (win == null || !win.IsLoaded)
                {
                    win = new ColumnSettingWindow(this, datagrid);
                }
                else
                {
                    win.parent = this;
                }
                var window = Window.GetWindow(this);
                win.Owner = window;
                win.SetColumnSetting();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 1066, "datagrid_ColumnReordered", @"C:\Projects\Widgets\ReportModule\Views\ReportView.xaml.cs");
            }
        }

        /// <summary>
        /// Moves the subscription to another channel. The handler is removed from the old platform
        /// before the new one is fetched and subscribed. Failures are logged, and if the fetch
        /// fails the channel field already holds the new value.
        /// </summary>
        public void SetChannelId(Guid channel)
        {
            try
            {
                this.channel = channel;
                if (eventPlatform != null)
                {
                    eventPlatform.Unsubscribe(OnEventPlatformMessage);
                }
                eventPlatform = ReportModule.EventPlatform.FetchEventPlatform(this.channel.ToString());
                eventPlatform.Subscribe(OnEventPlatformMessage);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }



        private void btn_allMarketSetting_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the popup; both mode handlers below close it.
            this.PART_Popup.IsOpen = !this.PART_Popup.IsOpen;
        }
        /// <summary>
        /// Mode 0 shows the all-market button and hides the chase button and the chase-tick panel.
        /// </summary>
        private void radiButton_allMarket_Click(object sender, RoutedEventArgs e)
        {
            viewModel.AllMarketChaseType = 0;
            commonLogs.Debug(this, "3 viewModel.AllMarketChaseType=" + viewModel.AllMarketChaseType.ToString());
            btn_allMarket.Visibility = System.Windows.Visibility.Visible;

            btn_allChase.Visibility = System.Windows.Visibility.Collapsed;
            stackPanel_chaseTick.Visibility = System.Windows.Visibility.Collapsed;
            this.PART_Popup.IsOpen = false;
        }
        /// <summary>
        /// Mode 1 is the reverse: the chase button and tick panel are shown and the all-market
        /// button is hidden. ReportView_Loaded also calls this handler with a null event argument,
        /// which it does not use.
        /// </summary>
        private void radiButton_allChase_Click(object sender, RoutedEventArgs e)
        {
            viewModel.AllMarketChaseType = 1;
            commonLogs.Debug(this, "4 viewModel.AllMarketChaseType=" + viewModel.AllMarketChaseType.ToString());
            btn_allMarket.Visibility = System.Windows.Visibility.Collapsed;

            btn_allChase.Visibility = System.Windows.Visibility.Visible;
            stackPanel_chaseTick.Visibility = System.Windows.Visibility.Visible;
            this.PART_Popup.IsOpen = false;
        }

        #region TQuoteOrderBox Setting
        /// <summary>
        /// Serializes the filters as compact JSON, one comma-joined string per non-empty filter,
        /// and always adds AllMarketChaseType. Accounts A1 and A2 with chase mode 1 give
        /// {"FilterAccount":"A1,A2","AllMarketChaseType":"1"}. Any exception returns an empty
        /// string.
        /// </summary>
        string IMasterWidget.GetSettingString()
        {
            try
            {
                var jsonObj = new JObject();
                if (viewModel.FilterContact.Count > 0)
                {
                    jsonObj["FilterContact"] = string.Join(",", viewModel.FilterContact);
                }
                if (viewModel.FilterAccount.Count > 0)
                {
                    jsonObj["FilterAccount"] = string.Join(",", viewModel.FilterAccount);
                }
                if (viewModel.FilterExchange.Count > 0)
                {
                    jsonObj["FilterExchange"] = string.Join(",", viewModel.FilterExchange);
                }
                if (viewModel.FilterProduct.Count > 0)
                {
                    jsonObj["FilterProduct"] = string.Join(",", viewModel.FilterProduct);
                }
                if (viewModel.FilterCallPut.Count > 0)
                {
                    jsonObj["FilterCallPut"] = string.Join(",", viewModel.FilterCallPut);
                }
                if (viewModel.FilterMonth.Count > 0)
                {
                    jsonObj["FilterMonth"] = string.Join(",", viewModel.FilterMonth);
                }
                jsonObj["AllMarketChaseType"] = viewModel.AllMarketChaseType.ToString();
                return jsonObj.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Proceeds only when the section name or the setting mentions TQuoteOrderBox. Each present
        /// key is split on commas; exchange and product values pass through a HashSet, which drops
        /// duplicates. Splitting a string always yields at least one element, so every present key
        /// gets the has-filter header style, even for an empty value.
        /// </summary>
        void IMasterWidget.SetSettingString(string setting)
        {
            try
            {
                if (!sessionKey.Contains("TQuoteOrderBox") && !setting.Contains("TQuoteOrderBox"))
                    return;
                if (!string.IsNullOrEmpty(setting))
                {
                    var jsonObj = Newtonsoft.Json.JsonConvert.DeserializeObject(setting) as JObject;
                    if (jsonObj["FilterContact"] != null)
                    {
                        viewModel.FilterContact = jsonObj["FilterContact"].ToString().Split(',').ToList();
                        if (viewModel.FilterContact.Count > 0)
                        {
                            col_Contract.HeaderStyle = this.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                        }
                    }
                    if (jsonObj["FilterAccount"] != null)
                    {
                        viewModel.FilterAccount = jsonObj["FilterAccount"].ToString().Split(',').ToList();
                        if (viewModel.FilterAccount.Count > 0)
                        {
                            col_Account.HeaderStyle = this.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                        }
                    }
                    if (jsonObj["FilterExchange"] != null)
                    {
                        HashSet<string> filterExchange = new HashSet<string>();
                        foreach (string item in jsonObj["FilterExchange"].ToString().Split(','))
                        {
                            filterExchange.Add(item);
                        }
                        viewModel.FilterExchange = filterExchange;
                        if (viewModel.FilterExchange.Count > 0)
                        {
                            col_Exchange.HeaderStyle = this.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                        }
                    }
                    if (jsonObj["FilterProduct"] != null)
                    {
                        HashSet<string> filterProduct = new HashSet<string>();
                        foreach (string item in jsonObj["FilterProduct"].ToString().Split(','))
                        {
                            filterProduct.Add(item);
                        }
                        viewModel.FilterProduct = filterProduct;
                        if (viewModel.FilterProduct.Count > 0)
                        {
                            col_Product.HeaderStyle = this.FindResource("FilterColumnHeaderStyle_HasFilter") as Style;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }


        #endregion TQuoteOrderBox Setting

        #region show by account filter

        /// <summary>
        /// First-load setup. Four columns are removed from the grid before the saved layout is
        /// restored, so the saved lists index only the remaining columns.
        /// </summary>
        private void ReportView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    datagrid.Columns.Remove(col_OrderTime); //remove invisible column for better performance
                    datagrid.Columns.Remove(col_FilledTime);
                    datagrid.Columns.Remove(col_CallPut);
                    datagrid.Columns.Remove(col_Month);

                    // The Tag text is searched for flag substrings, and either flag moves the
                    // settings to the "ReportModule_TQuoteOrderBox" INI section. The account flag
                    // also enables account filtering and, when account filters already exist,
                    // applies them through FilterUpdate.
                    if (this.Tag != null)
                    {
                        string tagString = this.Tag.ToString();
                        if (tagString.Contains("EnableCountFilter=1"))
                        {
                            comboBox_showReportCount.Visibility = Visibility.Visible;
                            sessionKey = "ReportModule_TQuoteOrderBox";
                        }
                        if (tagString.Contains("EnableAccountColumnFilter=1"))
                        {
                            viewModel.EnableAccountColumnFilter = true;
                            sessionKey = "ReportModule_TQuoteOrderBox";
                            if (viewModel.FilterAccount.Count > 0)
                            {
                                col_Account.HeaderStyle = this.Resources["FilterColumnHeaderStyle_HasFilter"] as Style;
                                viewModel.FilterUpdate();
                            }
                            else
                            {
                                col_Account.HeaderStyle = this.Resources["FilterColumnHeaderStyle"] as Style;
                            }
                        }
                    }

                    // Runs after the sessionKey choice above, so the layout is read from the same
                    // section this view saves to.
                    RestoreColumnSetting();
                    // TQuoteOrderBox views always start in chase mode; the click handler is called
                    // directly so the buttons and the tick panel match the mode.
                    if (sessionKey == "ReportModule_TQuoteOrderBox")
                    {
                        viewModel.AllMarketChaseType = 1;
                        commonLogs.Debug(this, "5 viewModel.AllMarketChaseType=" + viewModel.AllMarketChaseType.ToString());
                        radiButton_allChase.IsChecked = true;
                        radiButton_allChase_Click(radiButton_allChase, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }
        /// <summary>
        /// Applies the account list carried by the event arguments. The list is joined with spaces
        /// and compared with m_obj, so a repeat of the same list in the same order is ignored;
        /// ["A", "B"] becomes "A B". When the filter was empty before and is still empty,
        /// FilterUpdate is skipped, although m_obj has already been updated.
        /// </summary>
        private void FilterAccount(object obj)
        {
            try
            {
                var eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs != null)
                {
                    List<string> accounts = eventPlatformArgs.Args as List<string>;
                    if (accounts != null)
                    {
                        if (m_obj == null || m_obj != string.Join(" ", accounts))
                        {
                            m_obj = string.Join(" ", accounts);
                            int preFilterAccountCount = viewModel.FilterAccount.Count;
                            // ToList gives the view model its own list, separate from the one in
                            // the message.
                            viewModel.FilterAccount = accounts.ToList();
                            Func.SystemLogger(LogStatus.Debug, $"[FilterAccount] [{GetHashCode()}] {viewModel.FilterAccount.Count}");
                            if (preFilterAccountCount == 0 && viewModel.FilterAccount.Count == 0)
                            {
                                return;
                            }
                            viewModel.FilterUpdate();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Handles only messages for this view's channel on the FilterAccount event channel and
        /// ignores all others.
        /// </summary>
        private void OnEventPlatformMessage(object obj)
        {
            try
            {
                var eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs != null)
                {
                    if (eventPlatformArgs.Guid == GetChannelId() && eventPlatformArgs.EventPlatformChannel == EventPlatformChannelEnum.FilterAccount)
                    {
                        FilterAccount(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        public Guid GetChannelId()
        {
            return channel;
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            _mdiWindow = mdiWindow;
        }
        public IMdiWindow MdiWindow
        {
            get { return _mdiWindow; }
        }
    }
}
