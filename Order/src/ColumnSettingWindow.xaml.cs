/*
 * Shows a dialog that lists the columns of a parent report grid with a checkbox for each, and
 * stores the font size and row height used for those grids. The constructor copies the parent
 * grid's column headers and visibility into two parallel lists, and the Loaded handler turns them
 * into the static colDatas collection that the dialog's grid shows. Clicking a checkbox asks the
 * parent to reapply its column setting. Changing a size, a decimal option or a digit length saves
 * that value with Func.SetAppCommonProperty and broadcasts it with Func.SendMessage under a
 * command name.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace Order
{
    /// <summary>
    /// Interaction logic for ColumnSettingWindow.xaml
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        /// <summary>
        /// Because this is static, every window of this type shares one collection; each
        /// ReloadColumns clears it and fills it again from that window's lists.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        /// <summary>
        /// Holds headers in the order the parent grid's columns appear; entry i of list_column is
        /// the visibility of header i, and ReloadColumns depends on both lists having the same
        /// length.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<bool> list_column = new List<bool>();
        private UserControl parent;
        private int lShowDigitLength = 0;
        /// <summary>
        /// These defaults are restored when the stored value is not a positive integer.
        /// </summary>
        int fontsize = 14;
        int rowheight = 30;
        public ColumnSettingWindow(UserControl p)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            parent = p;
            // GetWindow returns null when the control is not hosted in a window, so the main
            // window becomes the owner instead.
            Window w = Window.GetWindow(p);
            if (w == null)
            {
                Owner = Application.Current.MainWindow;
            }
            else
            {
                Owner = w;
            }
            Icon = Application.Current.MainWindow.Icon;
            myDataGrid.ItemsSource = colDatas;


            // TryParse sets fontsize to 0 when parsing fails, and the check below turns 0 into 14;
            // for example "abc" gives 0 and then 14, and "-3" gives 14 as well.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontsize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowheight);
            if (fontsize <= 0)
                fontsize = 14;
            if (rowheight <= 0)
                rowheight = 30;
            // These values are set before ValueChanged is subscribed further down, so the initial
            // values do not trigger a save or a broadcast.
            int_fontsize.Value = fontsize;
            int_Rowheight.Value = rowheight;


            StackPanel_IsDecimal.Visibility = Visibility.Collapsed;
            StackPanel_showdigitlength.Visibility = Visibility.Collapsed;

            string AvgPriceShowDigitLength = Func.GetAppGlobalPermanentData("AvgPriceShowDigitLength", "0");
            string marginIsDecimalOrInt = Func.GetAppGlobalPermanentData("MarginIsInteger", "0");
            Common.isDecimal = marginIsDecimalOrInt;
            // Convert.ToInt32 throws if the stored text is not an integer, and that would abort
            // the constructor.
            Common.ShowDigitLength = Convert.ToInt32(AvgPriceShowDigitLength);

            this.Loaded += new RoutedEventHandler(ColumnSettingWindow_Loaded);
            int_fontsize.ValueChanged += int_fontsize_ValueChanged;
            // Both spinners share one handler, which reads and saves both values whatever changed.
            int_Rowheight.ValueChanged += int_fontsize_ValueChanged;

            // Each branch handles one parent type and gathers text columns whose header is neither
            // null nor "NULLCOL", keeping the grid order. A parent that matches no branch leaves
            // both lists empty, and the grid is then collapsed below.
            if (parent is UserControl1)
            {
                UserControl1 ucc1 = parent as UserControl1;

                foreach (var item in ucc1.myDataGrid.Columns)
                {
                    DataGridTextColumn textcolumn = item as DataGridTextColumn;
                    if (textcolumn != null)
                    {
                        if (textcolumn.Header != null && textcolumn.Header.ToString() != "NULLCOL")
                        {
                            list_column_order.Add(textcolumn.Header.ToString());
                            if (textcolumn.Visibility == System.Windows.Visibility.Visible)
                                list_column.Add(true);
                            else
                                list_column.Add(false);
                        }
                    }
                }
            }
            else if (parent is UserControl2)
            {
                UserControl2 ucc1 = parent as UserControl2;

                foreach (var item in ucc1.myDataGrid.Columns)
                {
                    DataGridTextColumn textcolumn = item as DataGridTextColumn;
                    if (textcolumn != null)
                    {
                        if (textcolumn.Header != null && textcolumn.Header.ToString() != "NULLCOL")
                        {
                            list_column_order.Add(textcolumn.Header.ToString());
                            if (textcolumn.Visibility == System.Windows.Visibility.Visible)
                                list_column.Add(true);
                            else
                                list_column.Add(false);
                        }
                    }
                    else
                    {
                        // For this parent, template columns are listed only when their header
                        // equals one of two localized resource strings; all other template columns
                        // stay out of the dialog.
                        DataGridTemplateColumn templatecolumn = item as DataGridTemplateColumn;
                        if (templatecolumn != null && templatecolumn.Header != null && templatecolumn.Header.ToString() != "NULLCOL")
                        {
                            if (templatecolumn.Header.ToString() == Func.GetResource("TradeReport.k20", "").ToString() || templatecolumn.Header.ToString() == Func.GetResource("TradeReport.k22", "").ToString())
                            {
                                list_column_order.Add(templatecolumn.Header.ToString());
                                if (templatecolumn.Visibility == System.Windows.Visibility.Visible)
                                    list_column.Add(true);
                                else
                                    list_column.Add(false);
                            }
                        }
                    }
                }
            }
            else if (parent is UserControl4)
            {
                UserControl4 ucc1 = parent as UserControl4;

                foreach (var item in ucc1.myDataGrid.Columns)
                {
                    DataGridTextColumn textcolumn = item as DataGridTextColumn;
                    if (textcolumn != null)
                    {
                        if (textcolumn.Header != null && textcolumn.Header.ToString() != "NULLCOL")
                        {
                            list_column_order.Add(textcolumn.Header.ToString());
                            if (textcolumn.Visibility == System.Windows.Visibility.Visible)
                                list_column.Add(true);
                            else
                                list_column.Add(false);
                        }
                    }
                    else
                    {
                        // Only the template column whose header matches the "PositionReport.k43"
                        // resource, which defaults to "Exercise", is offered here; ClosedPosition
                        // below applies the same rule.
                        DataGridTemplateColumn templatecolumn = item as DataGridTemplateColumn;
                        if (templatecolumn != null && templatecolumn.Header != null && templatecolumn.Header.ToString() != "NULLCOL")
                        {
                            if (templatecolumn.Header.ToString() == Func.GetResource("PositionReport.k43", "Exercise").ToString())
                            {
                                list_column_order.Add(templatecolumn.Header.ToString());
                                if (templatecolumn.Visibility == System.Windows.Visibility.Visible)
                                    list_column.Add(true);
                                else
                                    list_column.Add(false);
                            }
                        }
                    }
                }
            }
            else if (parent is ExerciseStatus)
            {
                ExerciseStatus ucc1 = parent as ExerciseStatus;

                foreach (var item in ucc1.myDataGrid.Columns)
                {
                    DataGridTextColumn textcolumn = item as DataGridTextColumn;
                    if (textcolumn != null)
                    {
                        if (textcolumn.Header != null && textcolumn.Header.ToString() != "NULLCOL")
                        {
                            list_column_order.Add(textcolumn.Header.ToString());
                            if (textcolumn.Visibility == System.Windows.Visibility.Visible)
                                list_column.Add(true);
                            else
                                list_column.Add(false);
                        }
                    }
                }
            }
            else if (parent is ClosedPosition)
            {
                ClosedPosition ucc1 = parent as ClosedPosition;

                foreach (var item in ucc1.myDataGrid.Columns)
                {
                    DataGridTextColumn textcolumn = item as DataGridTextColumn;
                    if (textcolumn != null)
                    {
                        if (textcolumn.Header != null && textcolumn.Header.ToString() != "NULLCOL")
                        {
                            list_column_order.Add(textcolumn.Header.ToString());
                            if (textcolumn.Visibility == System.Windows.Visibility.Visible)
                                list_column.Add(true);
                            else
                                list_column.Add(false);
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn templatecolumn = item as DataGridTemplateColumn;
                        if (templatecolumn != null && templatecolumn.Header != null && templatecolumn.Header.ToString() != "NULLCOL")
                        {
                            if (templatecolumn.Header.ToString() == Func.GetResource("PositionReport.k43", "Exercise").ToString())
                            {
                                list_column_order.Add(templatecolumn.Header.ToString());
                                if (templatecolumn.Visibility == System.Windows.Visibility.Visible)
                                    list_column.Add(true);
                                else
                                    list_column.Add(false);
                            }
                        }
                    }
                }
            }

            if (parent is UserControl4_1)
                StackPanel_showdigitlength.Visibility = Visibility.Collapsed;

            // The dark theme swaps in a window style looked up by resource key.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // With nothing to toggle, the grid is hidden rather than shown empty.
            if (list_column.Count == 0)
            {
                myDataGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The list is filled here rather than in the constructor, after the window has loaded.
        /// </summary>
        void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadColumns();
        }

        /// <summary>
        /// Saves whatever both spinners show and sends them as "font|row"; for example, 16 and 30
        /// give "16|30". If a spinner's text is not a number, TryParse leaves 0 in its field, and 0
        /// is what gets saved and sent.
        /// </summary>
        void int_fontsize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
            try
            {
                int.TryParse(int_fontsize.Text, out fontsize);
                int.TryParse(int_Rowheight.Text, out rowheight);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            Func.SetAppCommonProperty("ColumnFontSize", fontsize.ToString());
            Func.SetAppCommonProperty("ColumnRowHeight", rowheight.ToString());

            Func.SendMessage(this, Define.MessageType.COMMAND, fontsize.ToString() + "|" + rowheight.ToString(), "OrderManager_SizeChange");
        }

        /// <summary>
        /// Rebuilds the shared collection from the two parallel lists by index. If an exception is
        /// logged partway through, the collection keeps only the items added before it.
        /// </summary>
        void ReloadColumns()
        {
            try
            {
                colDatas.Clear();
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string str = list_column_order[i];
                    bool bln = list_column[i];
                    colDatas.Add(new ColumnData(str, bln));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Connects the close button and title bar by their template part names; a template without
        /// a part just skips that hook.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn = GetTemplateChild("PART_Close") as Button;
            if (btn != null)
            {
                btn.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border bdr = GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be down, which this MouseLeftButtonDown
            // handler ensures.
            this.DragMove();
        }
        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();

        }

        //DataGrid一粒數>0
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;

            // The scan reads the Check flags already held in colDatas. If none is set, the clicked
            // box is ticked again and the parent is not notified, so at least one column stays
            // selected.
            bool anyChecked = false;
            foreach (var item in colDatas)
            {
                if (item.Check)
                {
                    anyChecked = true;
                    break;
                }
            }
            if (!anyChecked)
            {
                cb.IsChecked = true;
                return;
            }


            // The parent is told to reapply its column setting; a parent of any other type gets no
            // call.
            if (parent is UserControl1)
            {
                UserControl1 ucc1 = parent as UserControl1;
                ucc1.ModifyColumnSetting();
            }
            else if (parent is UserControl2)
            {
                UserControl2 ucc1 = parent as UserControl2;
                ucc1.ModifyColumnSetting();
            }
            else if (parent is UserControl4)
            {
                UserControl4 ucc1 = parent as UserControl4;
                ucc1.ModifyColumnSetting();
            }
            else if (parent is ExerciseStatus)
            {
                ExerciseStatus ucc1 = parent as ExerciseStatus;
                ucc1.ModifyColumnSetting();
            }
            else if (parent is ClosedPosition)
            {
                ClosedPosition ucc1 = parent as ClosedPosition;
                ucc1.ModifyColumnSetting();
            }
        }

        private void IsDecimal_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so both unchecked and indeterminate give "0".
            string isdecimal = "0";
            if (CheckBox_IsDecimal.IsChecked == true)
            {
                isdecimal = "1";
            }
            else
            {
                isdecimal = "0";
            }

            Func.SetAppCommonProperty("OrderManager_IsDecimal", isdecimal);
            Func.SendMessage(this, Define.MessageType.COMMAND, isdecimal, "OrderManager_IsDecimalChange");
        }

        private void Cbx_showdigitlength_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and this clamps it to 0; otherwise the
            // index itself is the digit length, so the third item gives 2.
            lShowDigitLength = Cbx_showdigitlength.SelectedIndex < 0 ? 0 : Cbx_showdigitlength.SelectedIndex;

            Func.SetAppCommonProperty("OrderManager_ShowDigitLength", lShowDigitLength.ToString());
            // This message carries the int itself, while the other messages here send strings.
            Func.SendMessage(this, Define.MessageType.COMMAND, lShowDigitLength, "OrderManager_ShowDigitLength_Changed");
        }
    }

    /// <summary>
    /// One row of the column dialog: Name is the column header and Check is whether that column is
    /// marked visible.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        #region INPC
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is checked for null first, so raising the event with no subscribers does
        /// nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
        private bool _Check;
        private string _Name;
        /// <summary>
        /// The fields are assigned directly, so construction raises no change notifications.
        /// </summary>
        public ColumnData(string name, bool call)
        {
            this._Name = name;
            this._Check = call;
        }
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {

            }
        }

        public bool Check
        {
            get { return _Check; }
            set
            {
                // The equality guard stops setting the same value from raising a redundant
                // notification.
                if (this._Check == value) return;
                this._Check = value;
                Notify("Check");
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                if (this._Name == value) return;
                this._Name = value;
                Notify("Name");
            }
        }
    }
}
