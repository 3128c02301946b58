/*
 * Keeps a running total of the grid cells collected in Common.CalList and shows it in a small
 * movable window. Each entry carries a decimal value, a quantity and an operation. GetTotal adds
 * or subtracts value × quantity and publishes the result through the bindable Total string.
 * ReGetAll re-reads each entry's value from its source cell first, while the
 * PositionTracker_RestartCalTool framework message triggers only a recomputation. Loaded and
 * IsVisibleChanged centre the window over its owner, and its close paths hide it rather than close
 * it.
 */
using I4Framework;
using static I4Framework.Define;
using PositionTracker.Views;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace PositionTracker
{
    /// <summary>
    /// ComputeTool.xaml 的互動邏輯
    /// </summary>
    public partial class ComputeTool : Window,INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private string _Total;

        public string Total
        {
            get
            {
                return _Total;
            }
            set
            {
                // Equal strings return early, so bindings are notified only on a real change.
                if (_Total == value)
                    return;
                _Total = value;
                Notify("Total");
            }
        }





        private void OrderBoxWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }


        private void ComputeTool_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                double fHeight = 0; double fWidth = 0;

                // Skips positioning until the window has a measured size; a width or height of
                // zero or less means layout has not produced one yet.
                if (this.ActualHeight <= 0 || this.ActualWidth <= 0) return;
                fHeight = this.ActualHeight;
                fWidth = this.ActualWidth;
                if (this.Owner != null)
                {
                    Window parent = this.Owner;
                    if (parent != null)
                    {
                        double p_width = 0; double p_height = 0;

                        // A maximized owner is centred against the working area of the screen
                        // holding its handle, using the main window's actual size rather than the
                        // owner's.
                        if (parent.WindowState == WindowState.Maximized)
                        {
                            var interop = new WindowInteropHelper(parent);
                            var scrn = System.Windows.Forms.Screen.FromHandle(interop.Handle);
                            double n_height = Application.Current.MainWindow.ActualHeight;
                            double n_width = Application.Current.MainWindow.ActualWidth;
                            p_height = scrn.WorkingArea.Top + (n_height - fHeight) / 2;
                            p_width = scrn.WorkingArea.Left + (n_width - fWidth) / 2;
                        }
                        else
                        {
                            // Otherwise the window is centred on the owner's bounds. Example:
                            // owner Left 100 and ActualWidth 800 with this window 200 wide give
                            // Left = 100 + (800 - 200) / 2 = 400.
                            p_width = parent.Left + (parent.ActualWidth - fWidth) / 2;
                            p_height = parent.Top + (parent.ActualHeight - fHeight) / 2;
                        }
                        this.Top = p_height;
                        this.Left = p_width;


                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Errors, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ComputeTool_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {



                double fHeight = 0; double fWidth = 0;

                // Repeats the load-time centring, because IsVisibleChanged fires on every show and
                // hide.
                if (this.ActualHeight <= 0 || this.ActualWidth <= 0) return;
                fHeight = this.ActualHeight;
                fWidth = this.ActualWidth;
                if (this.Owner != null)
                {


                    Window parent = this.Owner;
                    if (parent != null)
                    {
                        double p_width = 0; double p_height = 0;
                        if (parent.WindowState == WindowState.Maximized)
                        {
                            var interop = new WindowInteropHelper(parent);
                            var scrn = System.Windows.Forms.Screen.FromHandle(interop.Handle);
                            double n_height = Application.Current.MainWindow.ActualHeight;
                            double n_width = Application.Current.MainWindow.ActualWidth;
                            p_height = scrn.WorkingArea.Top + (n_height - fHeight) / 2;
                            p_width = scrn.WorkingArea.Left + (n_width - fWidth) / 2;
                        }
                        else
                        {
                            p_width = parent.Left + (parent.ActualWidth - fWidth) / 2;
                            p_height = parent.Top + (parent.ActualHeight - fHeight) / 2;
                        }
                        this.Top = p_height;
                        this.Left = p_width;
                    }
                }
                else
                {
                    // With no owner, the window is centred using the primary screen width and the
                    // work-area height.
                    var total_width = SystemParameters.PrimaryScreenWidth;
                    var total_heigh = SystemParameters.WorkArea.Height;
                    this.Top = (total_heigh / 2) - (fHeight / 2);
                    this.Left = (total_width / 2) - (fWidth / 2);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Errors, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 計算工具視窗
        /// </summary>
        public ComputeTool()
        {
            InitializeComponent();
            this.DataContext = this;

            this.Loaded += ComputeTool_Loaded;

            this.Owner = Application.Current.MainWindow;
            this.Icon = Application.Current.MainWindow.Icon;
            this.Title = Func.GetResource("CalWindow.k01", "ComputeTool").ToString();
            // Binds the shared Common.CalList collection directly as the list's source.
            this.Listbox.ItemsSource = Common.CalList;
            this.IsVisibleChanged += ComputeTool_IsVisibleChanged;

            // Registers for the framework message handled in OnFrameworkMessageEx.
            Func.RegisterMessage(this, "PositionTracker_RestartCalTool");

            // The first total uses whatever Dec values the entries already hold; cells are not
            // re-read until ReGetAll.
            GetTotal();


        }
        public void ReGetAll()
        { 
            decimal dc = 0;
            foreach (var item in Common.CalList)
            {
                dc = 0;
                // Evaluates the column's own Binding against the row item by attaching it to a
                // throwaway element's Tag, then parses the result as a decimal. Columns that are
                // not bound columns, and text that does not parse, leave 0.
                DataGridCellInfo cellInfo = new DataGridCellInfo(item.Cell);
                DataGridBoundColumn column = cellInfo.Column as DataGridBoundColumn;

                if (column != null)
                {
                    FrameworkElement element = new FrameworkElement { DataContext = cellInfo.Item };
                    BindingOperations.SetBinding(element, FrameworkElement.TagProperty, column.Binding);
                    decimal.TryParse(Convert.ToString(element.Tag), out dc);
                    
                }
                // Dec is overwritten for every entry, so a failed read sets that entry's
                // contribution to zero.
                item.Dec = dc;
            }

            GetTotal();
        }
        public void GetTotal()
        {
            decimal _Total = 0;
            foreach (var item in Common.CalList)
            {
                // Only Addition and Subtraction count; any other operation adds nothing. Example:
                // (Addition, 10, qty 2) and (Subtraction, 3, qty 1) give 20 - 3 = 17.
                switch (item.Operation)
                {
                    case OperationCal.Addition:
                        _Total += item.Dec* item.Qty;
                        break;
                    case OperationCal.Subtraction:
                        _Total -= item.Dec * item.Qty;
                        break;
                    default:
                        break;
                }
            }
            // The total is stored as a string produced by decimal.ToString under the current
            // culture.
            Total= _Total.ToString();

        }


        public override void OnApplyTemplate()
        {
            var closebtn = this.GetTemplateChild("PART_Close") as Button;

            if (closebtn != null)
            {
                closebtn.Click += new RoutedEventHandler(this.btn_close_Click);

            }

            var border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }


        }

        private void Img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 左鍵拖曳
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// btn_close_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hides instead of closing, so the same instance and its list binding remain.
            this.Hide();
        }

        /// <summary>
        /// 確定、取消按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // Tag "1" hides the window; any other tag re-reads every cell and recomputes the
            // total.
            if (((Button)sender).Tag.ToString() == "1")
            {
                //取消

                this.Hide();

            }
            else
            {
                ReGetAll();
            }
        }
        /// <summary>
        /// 處理電文
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Only the PositionTracker_RestartCalTool group is handled; it recomputes from
                // stored values without re-reading cells.
                if (Group as string == "PositionTracker_RestartCalTool")
                {
                    GetTotal();
                }
            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                // The line number comes from the exception's first stack frame and is 0 when no
                // debug symbols are available.
                int iLine = st.GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.Errors, this, ex.Message + "  " + iLine.ToString() + Environment.NewLine + ex.StackTrace);
            }
        }
        public void Dispose()
        {
            // Removes the handlers attached in the constructor and OnApplyTemplate. A new delegate
            // with the same target and method removes the earlier one.
            this.Loaded -= ComputeTool_Loaded;

            this.IsVisibleChanged -= ComputeTool_IsVisibleChanged;

            var closebtn = this.GetTemplateChild("PART_Close") as Button;

            if (closebtn != null)
            {
                closebtn.Click -= new RoutedEventHandler(this.btn_close_Click);
            }

            var border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown -= new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);

            }

        }
    }
}
