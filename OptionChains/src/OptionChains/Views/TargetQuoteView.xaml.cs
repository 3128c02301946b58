/*
 * Code-behind for a WPF user control that shows market data for the view model's current symbol: a
 * P/L summary grid, per-expiry IV and skew columns, two money-greeks grids (total and today), and
 * a spinner with a textbox for editing a simulated underlying position. The constructor takes its
 * TargetQuoteViewModel from the DataContext that the XAML sets, and SetParent must run before
 * SubSymbol, the sim-qty TextChanged handler or a border click, because those use the parent
 * directly. AddMontageData builds the grid cells for a list of months and binds each TextBlock to
 * an ExpiryData, MoneyGreeksData or PLData object. Those objects are kept in dictionaries keyed by
 * month or tag, so other code updates values through them and not through the visuals. The
 * textbox's TextChanged handler, which pushes SetSimPosition, is attached only while the spinner
 * is shown and is detached again when the spinner hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Puzzle.Interfaces.Infrastructure;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using OptionChains.ViewModels;

namespace OptionChains.Views
{
    /// <summary>
    /// TargetQuoteView.xaml 的互動邏輯
    /// </summary>
    public partial class TargetQuoteView : UserControl
    {
        /// <summary>
        /// One logger shared by every instance, read from the module's static property when the
        /// type is initialized.
        /// </summary>
        private static ICommonLogs commonLogs = OptionChains.OptionChainsModule.CommonLogs;


        /// <summary>
        /// Set by SetParent. SubSymbol, the sim-qty TextChanged handler and
        /// border_MouseLeftButtonDown use it directly; only the combo-box handler checks it for
        /// null.
        /// </summary>
        public OptionChainsView parent;
        public TargetQuoteViewModel viewModel;

        /// <summary>
        /// Months currently laid out, without the "Total" entry. AddMontageData joins it with
        /// commas and compares the result to the incoming list to decide whether the tagged cells
        /// must be torn down.
        /// </summary>
        private List<string> m_list_month = new List<string>();
        /// <summary>
        /// Keyed by month. Entries are added here but never removed, so a month that leaves and
        /// comes back is rebound to the same ExpiryData.
        /// </summary>
        public Dictionary<string, ExpiryData> dict_expiryData = new Dictionary<string, ExpiryData>();
        /// <summary>
        /// Keyed by month and by "Total". It backs the cells of grid_total_greeks.
        /// </summary>
        public Dictionary<string, MoneyGreeksData> dict_totalMoneyGreeksData = new Dictionary<string, MoneyGreeksData>();
        /// <summary>
        /// Same keys as the total dictionary, but it backs grid_today_greeks.
        /// </summary>
        public Dictionary<string, MoneyGreeksData> dict_todayMoneyGreeksData = new Dictionary<string, MoneyGreeksData>();
        /// <summary>
        /// Keyed by the tags "Yd", "Td" and "Total", which are created on the first AddMontageData
        /// call.
        /// </summary>
        public Dictionary<string, PLData> dict_plData = new Dictionary<string, PLData>();

        /// <summary>
        /// Cleared on the first AddMontageData call, so the P/L grid cells are created only once
        /// per instance.
        /// </summary>
        private bool isFirstTime = true;
        public TargetQuoteView()
        {
            InitializeComponent();

            // The XAML is expected to set a TargetQuoteViewModel as DataContext during
            // InitializeComponent; otherwise the cast yields null and the next line throws.
            this.viewModel = this.DataContext as TargetQuoteViewModel;
            this.viewModel.SetServiceEvents();
            this.viewModel.view = this;

            // Each page caption comes from a localized resource, with the given literal used as
            // the fallback.
            comboBoxItem_page1.Content = Func.GetResource("OptionChains.SimPositinoPage1", "虚拟仓1").ToString();
            comboBoxItem_page2.Content = Func.GetResource("OptionChains.SimPositinoPage2", "虚拟仓2").ToString();
            comboBoxItem_page3.Content = Func.GetResource("OptionChains.SimPositinoPage3", "虚拟仓3").ToString();
        }

        /// <summary>
        /// The same parent is stored on both the view and its view model, so both refer to one
        /// OptionChainsView.
        /// </summary>
        public void SetParent(OptionChainsView p)
        {
            this.parent = p;
            this.viewModel.parent = p;
        }

        /// <summary>
        /// 訂閱 商品
        /// </summary>
        public void SubSymbol(string symbol)
        {
            commonLogs.Debug(this, "[SubSymbol] symbol=" + symbol);
            // A null or empty symbol returns at once, leaving the current symbol and the summary
            // greeks untouched.
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }
            // The symbol is assigned only when it differs; the summary refresh below runs in both
            // cases.
            if (this.viewModel.Symbol != symbol)
            {
                this.viewModel.Symbol = symbol;
            }

            // Needs parent to be set through SetParent first.
            parent.UpdateSummaryPositionGreeks(false);
        }

        public void UnSubSymbol()
        {
            commonLogs.Debug(this, "[UnSubSymbol] symbol clear");
            // With an empty symbol, border_MouseLeftButtonDown returns early and publishes
            // nothing.
            this.viewModel.Symbol = "";
        }

        /// <summary>
        /// Behaves like SubSymbol without the empty check or the summary refresh, so a null or
        /// empty symbol is assigned if it differs.
        /// </summary>
        public void SubSnapShotSymbol(string symbol)
        {
            if (this.viewModel.Symbol != symbol)
            {
                this.viewModel.Symbol = symbol;
            }
        }

        /// <summary>
        /// Unregisters this instance's messages, then clears the symbol.
        /// </summary>
        public void Dispose()
        {
            Func.UnRegisterAllMessage(this);
            this.UnSubSymbol();
        }

        #region event

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Hovering shows the spinner. The handler is removed and then added, so it ends up
        /// attached exactly once even if it was already attached, because removing an absent
        /// handler does nothing.
        /// </summary>
        private void border_SIMQty_MouseMove(object sender, MouseEventArgs e)
        {
            if (spinner_simqty.Visibility != Visibility.Visible)
            {
                textBox_simqty.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.textBox_simqty_TextChanged);
                textBox_simqty.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.textBox_simqty_TextChanged);
                spinner_simqty.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds the montage grids for the given months and appends "Total" to the caller's list.
        /// For example, with ["A1","A2"] the list becomes ["A1","A2","Total"]. grid_expiry gets
        /// cells in columns 0 and 1, the two greeks grids get cells in columns 0 to 2, and the
        /// cells of each column fill rows 1 to 4. If the first month already has cells, the method
        /// returns before changing anything, including the grid_montage widths.
        /// </summary>
        public void AddMontageData(List<string> list)
        {
            commonLogs.Debug(this, "[AddMontageData] " + string.Join(",", list));
            try
            {
                // On the first call only, this lays out the P/L grid: 3 columns (Yd, Td, Total) by
                // rows 1 to 4 (PL, TheoryPL, FloatingPL, ClosePL).
                if (this.isFirstTime)
                {
                    this.isFirstTime = false;

                    //add plSummary
                    for (int x = 0; x < 3; x++)
                    {
                        String tag = "";
                        if (x == 0)
                        {
                            tag = "Yd";
                        }
                        else if (x == 1)
                        {
                            tag = "Td";
                        }
                        else if (x == 2)
                        {
                            tag = "Total";
                        }
                        // An existing PLData for the tag is reused, so bindings always target the
                        // object stored in dict_plData.
                        PLData plData_Yd = null;
                        if (!this.dict_plData.ContainsKey(tag))
                        {
                            plData_Yd = new PLData(tag);
                            this.dict_plData[tag] = plData_Yd;
                        }
                        else
                        {
                            plData_Yd = this.dict_plData[tag];
                        }

                        for (int y = 1; y <= 4; y++)
                        {
                            Border border = new Border();
                            // Rows 1 and 3 use the plain value style and rows 2 and 4 use the
                            // alternating style. The same pattern repeats in every grid below.
                            if (y == 1 || y == 3)
                            {
                                border.Style = this.Resources["Border_Value"] as Style;
                            }
                            else
                            {
                                border.Style = this.Resources["Border_Value_Alternating"] as Style;
                            }
                            border.Tag = tag;
                            TextBlock textblock = new TextBlock();

                            textblock.Tag = tag;
                            Binding binding = new Binding();
                            if (y == 1)
                            {
                                binding.Path = new PropertyPath("PL");
                                textblock.Style = this.Resources["TextBlock_PL"] as Style;
                            }
                            else if (y == 2)
                            {
                                binding.Path = new PropertyPath("TheoryPL");
                                textblock.Style = this.Resources["TextBlock_TheoryPL"] as Style;
                            }
                            else if (y == 3)
                            {
                                binding.Path = new PropertyPath("FloatingPL");
                                textblock.Style = this.Resources["TextBlock_FloatingPL"] as Style;
                            }
                            else if (y == 4)
                            {
                                binding.Path = new PropertyPath("ClosePL");
                                textblock.Style = this.Resources["TextBlock_ClosePL"] as Style;
                            }

                            // Each TextBlock reads its value from the PLData property named by its
                            // row.
                            binding.Source = plData_Yd;
                            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            BindingOperations.SetBinding(textblock, TextBlock.TextProperty, binding);

                            // The border gets the same PLData as DataContext, so any
                            // DataContext-relative binding in its style resolves against that
                            // object.
                            border.DataContext = plData_Yd;
                            border.Child = textblock;

                            Grid.SetColumn(border, x);
                            Grid.SetRow(border, y);
                            this.grid_pl.Children.Add(border);
                        }
                    }
                }
                // Cells are torn down only when a previous list exists and its joined text differs
                // from the new one. An identical list keeps its cells, and the duplicate check
                // below then returns early.
                if (this.m_list_month.Count > 0)
                {
                    String shownMonths = string.Join(",", this.m_list_month);
                    String newMonths = string.Join(",", list);
                    if (shownMonths != newMonths)
                    {
                        // Only tagged borders are removed, which are the ones this method creates.
                        // The list copy allows removal while looping. Cast requires every child to
                        // be a Border; any other element throws, and the exception is caught and
                        // logged below.
                        List<Border> listBorder = this.grid_expiry.Children.Cast<Border>().ToList();
                        foreach (Border childBorder in listBorder)
                        {
                            if (childBorder.Tag != null)
                            {
                                this.grid_expiry.Children.Remove(childBorder);
                            }
                        }
                        // The first column definition is kept, and each month added below appends
                        // another one.
                        this.grid_expiry.ColumnDefinitions.RemoveRange(1, this.grid_expiry.ColumnDefinitions.Count - 1);


                        // Same teardown for the total greeks grid.
                        List<Border> listBorder2 = this.grid_total_greeks.Children.Cast<Border>().ToList();
                        foreach (Border childBorder in listBorder2)
                        {
                            if (childBorder.Tag != null)
                            {
                                this.grid_total_greeks.Children.Remove(childBorder);
                            }
                        }
                        this.grid_total_greeks.ColumnDefinitions.RemoveRange(1, this.grid_total_greeks.ColumnDefinitions.Count - 1);


                        // Same teardown for the today greeks grid.
                        List<Border> listBorder3 = this.grid_today_greeks.Children.Cast<Border>().ToList();
                        foreach (Border childBorder in listBorder3)
                        {
                            if (childBorder.Tag != null)
                            {
                                this.grid_today_greeks.Children.Remove(childBorder);
                            }
                        }
                        this.grid_today_greeks.ColumnDefinitions.RemoveRange(1, this.grid_today_greeks.ColumnDefinitions.Count - 1);
                    }
                }
                // The copy is taken before "Total" is appended, so m_list_month never contains it.
                this.m_list_month = list.ToList();

                string lastIndexString = "Total";
                // This mutates the caller's list, which then ends with "Total".
                list.Add(lastIndexString);

                foreach (String month in list)
                {
                    // If this month already has a tagged cell in grid_expiry, the whole method
                    // returns. "Total" never gets cells in grid_expiry, so that entry never
                    // matches this check.
                    foreach (Border border in this.grid_expiry.Children)
                    {
                        //story 年月已存在
                        if (border.Tag != null && border.Tag.ToString() == month)
                        {
                            return;
                        }
                    }

                    // The column index is the month's position in the list; a duplicated month
                    // gets the index of its first occurrence.
                    int count = list.IndexOf(month);
                    // grid_expiry gets no "Total" column; only the two greeks grids below have
                    // one.
                    if (month != lastIndexString)
                    {
                        Border expiryTitleBorder = new Border();
                        expiryTitleBorder.Tag = month;
                        TextBlock expiryTitleTextblock = new TextBlock();
                        expiryTitleTextblock.Foreground = Brushes.White;

                        // Here month is never "Total", so the first two characters are dropped. A
                        // month shorter than two characters throws, and the exception is caught
                        // below.
                        expiryTitleTextblock.Text = month == lastIndexString ? month : month.Substring(2);
                        expiryTitleTextblock.Tag = month;

                        expiryTitleBorder.Child = expiryTitleTextblock;
                        Grid.SetColumn(expiryTitleBorder, count);
                        ColumnDefinition columnDefinition = new ColumnDefinition();
                        columnDefinition.Width = new GridLength(1, GridUnitType.Star);
                        this.grid_expiry.ColumnDefinitions.Add(columnDefinition);
                        this.grid_expiry.Children.Add(expiryTitleBorder);

                        // An existing ExpiryData for the month is reused, so the values it already
                        // holds show up at once.
                        ExpiryData expiryData = null;
                        if (!this.dict_expiryData.ContainsKey(month))
                        {
                            expiryData = new ExpiryData(month);
                            this.dict_expiryData[month] = expiryData;
                        }
                        else
                        {
                            expiryData = this.dict_expiryData[month];
                        }


                        for (int y = 1; y <= 4; y++)
                        {
                            TextBlock ivChangTextblock = null;
                            Border childBorder = new Border();
                            if (y == 1 || y == 3)
                            {
                                childBorder.Style = this.Resources["Border_Value"] as Style;
                            }
                            else
                            {
                                childBorder.Style = this.Resources["Border_Value_Alternating"] as Style;
                            }
                            childBorder.Tag = month;
                            Grid innerGrid = new Grid();
                            TextBlock innerTextblock = new TextBlock();
                            // Row 2 gets no local Foreground, so the colour from the
                            // TextBlock_IVChange style applies. A local value would override a
                            // style setter.
                            if (y != 2)
                            {
                                innerTextblock.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);                             
                            }
                            innerTextblock.HorizontalAlignment = HorizontalAlignment.Right;
                            innerTextblock.Tag = month;

                            Binding binding = new Binding();
                            if (y == 1)
                            {
                                // Row 1 holds two TextBlocks in one inner Grid: the IV value and,
                                // styled with TextBlock_IV, the IVChangeString text, both bound to
                                // the same ExpiryData.
                                binding.Path = new PropertyPath("IV");

                                ivChangTextblock = new TextBlock();                               
                                ivChangTextblock.Style = this.Resources["TextBlock_IV"] as Style;
                                Binding binding2 = new Binding();
                                binding2.Path = new PropertyPath("IVChangeString");
                                binding2.Source = expiryData;
                                binding2.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                                BindingOperations.SetBinding(ivChangTextblock, TextBlock.TextProperty, binding2);
                            }
                            else if (y == 2)
                            {
                                binding.Path = new PropertyPath("IVChange");
                                innerTextblock.Style = this.Resources["TextBlock_IVChange"] as Style;
                            }
                            else if (y == 3)
                            {
                                // Rows 3 and 4 bind CSkw and PSkw and keep the default TextBlock
                                // style with the DataGridFG brush.
                                binding.Path = new PropertyPath("CSkw");
                            }
                            else if (y == 4)
                            {
                                binding.Path = new PropertyPath("PSkw");
                            }

                            binding.Source = expiryData;
                            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            BindingOperations.SetBinding(innerTextblock, TextBlock.TextProperty, binding);

                            childBorder.DataContext = expiryData;
                            innerGrid.Children.Add(innerTextblock);
                            if (ivChangTextblock != null)
                            {
                                innerGrid.Children.Add(ivChangTextblock);
                            }
                            childBorder.Child = innerGrid;

                            Grid.SetColumn(childBorder, count);
                            Grid.SetRow(childBorder, y);
                            this.grid_expiry.Children.Add(childBorder);

                        }
                    }

                    //小計
                    {
                        // The total-greeks column is built for every entry, including "Total",
                        // whose title is shown unshortened.
                        Border expiryTitleBorder = new Border();
                        expiryTitleBorder.Tag = month;
                        TextBlock expiryTitleTextblock = new TextBlock();
                        expiryTitleTextblock.Foreground = Brushes.White;

                        expiryTitleTextblock.Text = month == lastIndexString ? month : month.Substring(2);
                        expiryTitleTextblock.Tag = month;

                        expiryTitleBorder.Child = expiryTitleTextblock;
                        Grid.SetColumn(expiryTitleBorder, count);
                        ColumnDefinition columnDefinition = new ColumnDefinition();
                        columnDefinition.Width = new GridLength(1, GridUnitType.Star);
                        this.grid_total_greeks.ColumnDefinitions.Add(columnDefinition);
                        this.grid_total_greeks.Children.Add(expiryTitleBorder);

                        MoneyGreeksData moneyGreeksData = null;
                        // An existing MoneyGreeksData is reused, as with the other dictionaries;
                        // rows 1 to 4 bind Delta, Gamma, Theta and Vega.
                        if (!this.dict_totalMoneyGreeksData.ContainsKey(month))
                        {
                            moneyGreeksData = new MoneyGreeksData(month);
                            this.dict_totalMoneyGreeksData[month] = moneyGreeksData;
                        }
                        else
                        {
                            moneyGreeksData = this.dict_totalMoneyGreeksData[month];
                        }

                        for (int y = 1; y <= 4; y++)
                        {
                            Border border = new Border();
                            if (y == 1 || y == 3)
                            {
                                border.Style = this.Resources["Border_Value"] as Style;
                            }
                            else
                            {
                                border.Style = this.Resources["Border_Value_Alternating"] as Style;
                            }
                            border.Tag = month;
                            TextBlock textblock = new TextBlock();
                            textblock.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);
                            textblock.HorizontalAlignment = HorizontalAlignment.Right;
                            textblock.Tag = month;
                            Binding binding = new Binding();

                            if (y == 1)
                            {
                                binding.Path = new PropertyPath("Delta");
                            }
                            else if (y == 2)
                            {
                                binding.Path = new PropertyPath("Gamma");
                            }
                            else if (y == 3)
                            {
                                binding.Path = new PropertyPath("Theta");
                            }
                            else if (y == 4)
                            {
                                binding.Path = new PropertyPath("Vega");
                            }

                            binding.Source = moneyGreeksData;
                            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            BindingOperations.SetBinding(textblock, TextBlock.TextProperty, binding);

                            border.Child = textblock;

                            Grid.SetColumn(border, count);
                            Grid.SetRow(border, y);
                            this.grid_total_greeks.Children.Add(border);

                        }
                    }

                    //今天
                    {
                        // The today-greeks column mirrors the total block but draws on
                        // dict_todayMoneyGreeksData and grid_today_greeks.
                        Border expiryTitleBorder = new Border();
                        expiryTitleBorder.Tag = month;
                        TextBlock expiryTitleTextblock = new TextBlock();
                        expiryTitleTextblock.Foreground = Brushes.White;

                        expiryTitleTextblock.Text = month == lastIndexString ? month : month.Substring(2);
                        expiryTitleTextblock.Tag = month;

                        expiryTitleBorder.Child = expiryTitleTextblock;
                        Grid.SetColumn(expiryTitleBorder, count);
                        ColumnDefinition columnDefinition = new ColumnDefinition();
                        columnDefinition.Width = new GridLength(1, GridUnitType.Star);
                        this.grid_today_greeks.ColumnDefinitions.Add(columnDefinition);
                        this.grid_today_greeks.Children.Add(expiryTitleBorder);


                        MoneyGreeksData moneyGreeksData = null;
                        if (!this.dict_todayMoneyGreeksData.ContainsKey(month))
                        {
                            moneyGreeksData = new MoneyGreeksData(month);
                            this.dict_todayMoneyGreeksData[month] = moneyGreeksData;
                        }
                        else
                        {
                            moneyGreeksData = this.dict_todayMoneyGreeksData[month];
                        }


                        for (int y = 1; y <= 4; y++)
                        {
                            Border border = new Border();
                            if (y == 1 || y == 3)
                            {
                                border.Style = this.Resources["Border_Value"] as Style;
                            }
                            else
                            {
                                border.Style = this.Resources["Border_Value_Alternating"] as Style;
                            }
                            border.Tag = month;
                            TextBlock textblock = new TextBlock();
                            textblock.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);
                            textblock.HorizontalAlignment = HorizontalAlignment.Right;
                            textblock.Tag = month;
                            Binding binding = new Binding();

                            if (y == 1)
                            {
                                binding.Path = new PropertyPath("Delta");
                            }
                            else if (y == 2)
                            {
                                binding.Path = new PropertyPath("Gamma");
                            }
                            else if (y == 3)
                            {
                                binding.Path = new PropertyPath("Theta");
                            }
                            else if (y == 4)
                            {
                                binding.Path = new PropertyPath("Vega");
                            }

                            binding.Source = moneyGreeksData;
                            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            BindingOperations.SetBinding(textblock, TextBlock.TextProperty, binding);


                            border.Child = textblock;
                            Grid.SetColumn(border, count);
                            Grid.SetRow(border, y);
                            this.grid_today_greeks.Children.Add(border);
                        }
                    }
                }

                //固定 螢幕權重
                var cnt = list.Count;
                // cnt includes "Total". With two months cnt is 3, so columns 1, 3, 5 and 7 get
                // star weights 3, 4, 3 and 4. grid_montage needs at least eight column
                // definitions.
                this.grid_montage.ColumnDefinitions[1].Width = new GridLength(cnt, GridUnitType.Star);
                this.grid_montage.ColumnDefinitions[3].Width = new GridLength(cnt + 1, GridUnitType.Star);
                this.grid_montage.ColumnDefinitions[5].Width = new GridLength(cnt, GridUnitType.Star);
                this.grid_montage.ColumnDefinitions[7].Width = new GridLength(4, GridUnitType.Star);

            }
            catch (Exception ex)
            {
                // Any exception is logged and the method exits; cells added before the failure
                // stay in the grids.
                commonLogs.Error(this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The horizontal scrollbar shows only while the pointer is over the viewer.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            ((ScrollViewer)sender).HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            ((ScrollViewer)sender).HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// The wheel scrolls sideways. A positive Delta subtracts from the offset and moves toward
        /// the start; a negative Delta moves toward the end.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ((ScrollViewer)sender).ScrollToHorizontalOffset(((ScrollViewer)sender).HorizontalOffset - e.Delta);
        }

        /// <summary>
        /// Each spin step is 100 for symbols starting with "TC.S" and 1 otherwise. Focus then
        /// returns to the textbox.
        /// </summary>
        private void spinner_simqty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                if (this.viewModel.Symbol.StartsWith("TC.S"))
                {
                    this.viewModel.Position_SIM_Underlying = this.viewModel.Position_SIM_Underlying + 100;
                }
                else
                {
                    this.viewModel.Position_SIM_Underlying = this.viewModel.Position_SIM_Underlying + 1;
                }
            }
            else
            {
                if (this.viewModel.Symbol.StartsWith("TC.S"))
                {
                    this.viewModel.Position_SIM_Underlying = this.viewModel.Position_SIM_Underlying - 100;
                }
                else
                {
                    this.viewModel.Position_SIM_Underlying = this.viewModel.Position_SIM_Underlying - 1;
                }
            }

            textBox_simqty.Focus();

        }

        /// <summary>
        /// Empty text becomes "0", and that assignment runs this handler again with "0", which is
        /// then sent. Values beyond ±9999999 are clamped the same way, and the re-entry sends the
        /// clamped value. Text that does not parse, such as "-" or "1-2", sends nothing.
        /// </summary>
        private void textBox_simqty_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.textBox_simqty.Text == "")
            {
                textBox_simqty.Text = "0";
                return;
            }

            int netSum = 0;
            if (int.TryParse(this.textBox_simqty.Text, out netSum))
            {
                if (netSum > 9999999)
                {
                    netSum = 9999999;
                    textBox_simqty.Text = netSum.ToString();
                    return;
                }
                else if (netSum < -9999999)
                {
                    netSum = -9999999;
                    textBox_simqty.Text = netSum.ToString();
                    return;
                }

                // The sim-position key is the parent's current page prefix joined to the view
                // model's RealSymbol.
                var symbol = parent.SimPositionPage + this.viewModel.RealSymbol;
                OptionChainsModule.OrderService.SetSimPosition(symbol, netSum, null);
                commonLogs.Debug(this, "SetSimPosition symbol=" + symbol + " qty=" + netSum);
            }
        }

        #region textBox

        /// <summary>
        /// The first left click only focuses the textbox and selects its text. Later clicks while
        /// it is focused add 100 for "TC.S" symbols, otherwise 1. Marking the event handled stops
        /// the textbox from placing a caret.
        /// </summary>
        private void textBox_simqty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (textBox_simqty.IsFocused)
            {
                if (this.viewModel.Symbol.StartsWith("TC.S"))
                {
                    this.viewModel.Position_SIM_Underlying = this.viewModel.Position_SIM_Underlying + 100;
                }
                else
                {
                    this.viewModel.Position_SIM_Underlying = this.viewModel.Position_SIM_Underlying + 1;
                }
                textBox_simqty.Focus();
                textBox_simqty.SelectAll();
            }
            else
            {
                textBox_simqty.Focus();
                textBox_simqty.SelectAll();
            }
            e.Handled = true;
        }
        /// <summary>
        /// Clearing ContextMenu stops a menu from opening on right-click. While the textbox is
        /// focused, a right-click subtracts the same step that a left-click adds.
        /// </summary>
        private void textBox_simqty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            textBox_simqty.ContextMenu = null;
            if (textBox_simqty.IsFocused)
            {
                if (this.viewModel.Symbol.StartsWith("TC.S"))
                {
                    this.viewModel.Position_SIM_Underlying = this.viewModel.Position_SIM_Underlying - 100;
                }
                else
                {
                    this.viewModel.Position_SIM_Underlying = this.viewModel.Position_SIM_Underlying - 1;
                }
                textBox_simqty.Focus();
                textBox_simqty.SelectAll();
            }
            else
            {
                textBox_simqty.Focus();
                textBox_simqty.SelectAll();
            }
            e.Handled = true;
        }

        private void border_SIMQty_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Leaving the spinner detaches the handler and hides the spinner, so later text changes no
        /// longer push SetSimPosition.
        /// </summary>
        private void spinner_simqty_MouseLeave(object sender, MouseEventArgs e)
        {
            textBox_simqty.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.textBox_simqty_TextChanged);
            spinner_simqty.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Typed input is rejected unless every character is a digit or '-'. Position rules such as
        /// a single leading minus are left to int.TryParse in the TextChanged handler.
        /// </summary>
        private void textBox_simqty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        /// <summary>
        /// The pattern matches any run of characters other than digits and '-', so the method
        /// returns true only when no such character appears.
        /// </summary>
        private static bool IsTextAllowed_Int(string text)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Enter commits the way leaving the spinner does: the handler is detached and the spinner
        /// is hidden.
        /// </summary>
        private void textBox_simqty_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                textBox_simqty.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.textBox_simqty_TextChanged);
                spinner_simqty.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// A single click publishes the symbol's info on the OptionChains on-demand channel. A
        /// double click publishes an open-widget request on the multi-widget channel. The first
        /// click of a double click arrives with ClickCount 1, so it publishes the on-demand message
        /// first.
        /// </summary>
        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(this.viewModel.Symbol))
            {
                return;
            }

            if (e.ClickCount == 2)
            {
                //call order controller to open widget
                var publishArgs = new OpenWidgetEventPlatformArgs(this, Guid.Empty);


                // Broker and account are filled in only when the parent has a trading account;
                // otherwise the request carries none.
                if (this.parent.m_tradingAcc != null)
                {
                    publishArgs.BrokerId = this.parent.m_tradingAcc.BrokerId;
                    publishArgs.AccountId = this.parent.m_tradingAcc.AccountId;
                }

                publishArgs.Symbol = this.viewModel.Symbol;
                publishArgs.Price = this.viewModel.TradingPrice;
                publishArgs.Args = OptionChainsView.gobalSetting.OrderBoxType;
                publishArgs.SyncSymbol = this.viewModel.SyncSymbol;
                publishArgs.SetChannel(EventPlatformChannelEnum.MultiWidgetChannel);
                this.parent.eventPlatformFactory.FetchEventPlatform(publishArgs.EventPlatformChannel).Publish(publishArgs);
            }
            else
            {
                SymbolInfoBase o = OptionChains.OptionChainsModule.SymbolInfoService.GetSymbolInfo(this.viewModel.Symbol);
                var publishOnDemand = new EventPlatformArgs(this, Guid.Empty) { Args = o };
                this.parent.eventPlatformFactory
                    .FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_OptionChains_OnDemand)
                    .Publish(publishOnDemand);
            }
        }
        #endregion

        /// <summary>
        /// Clicking the quantity area shows the spinner with exactly one handler attached. Focus
        /// and select-all are queued at ContextIdle, after the current mouse input has been
        /// processed.
        /// </summary>
        private void border_SIMQty_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            textBox_simqty.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.textBox_simqty_TextChanged);
            textBox_simqty.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.textBox_simqty_TextChanged);
            spinner_simqty.Visibility = Visibility.Visible;
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
             {
                 textBox_simqty.Focus();
                 textBox_simqty.SelectAll();
             }));
        }

        private void spinner_simqty_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

        /// <summary>
        /// The check waits until focus has settled, so the spinner hides only if the textbox is
        /// still unfocused. This path hides the spinner without detaching the handler.
        /// </summary>
        private void textBox_simqty_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
           {
               if (!textBox_simqty.IsFocused) spinner_simqty.Visibility = Visibility.Hidden;
           }));
        }
        #endregion

        /// <summary>
        /// Changing the page switches the parent to the key at the selected index, requeries the
        /// sim positions and stores the index in tQuoteView's view model. SelectedIndex must be a
        /// valid index into SimPositionPageList. Reselecting the current page does nothing.
        /// </summary>
        private void comboBox_simPositionPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.parent != null)
            {
                var key = this.parent.SimPositionPageList[comboBox_simPositionPage.SelectedIndex];                
                if(key != this.parent.SimPositionPage)
                {
                    this.parent.SimPositionPage = key;
                    this.parent.ReQuerySimPosition();  
                    this.parent.tQuoteView.viewModel.SimPositionPageIndex = comboBox_simPositionPage.SelectedIndex;
                }                                                         
            }
        }
    }
}
