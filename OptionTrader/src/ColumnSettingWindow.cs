using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;
using Xceed.Wpf.Toolkit;

namespace OptionTrader
{
    /// <summary>One T-board column: whether it shows on the call side and on the put side.</summary>
    public class ColumnData
    {
        public string Name { get; set; }
        public bool Call { get; set; }
        public bool Put { get; set; }
    }

    /// <summary>
    /// The T-board's column settings: which columns show on each side, whether the sides stay in sync and mirror each
    /// other, and the font size. Each change is told to the board (OptionTrader_ChangeColumnShowHide,
    /// OptionTrader_ChangeFontSize), which reads the values from here.
    /// </summary>
    public class ColumnSettingWindow : Window
    {
        /// <summary>The columns, filled from the board's call grid the first time the window opens.</summary>
        public static List<ColumnData> colDatas = new List<ColumnData>();

        public IntegerUpDown int_fontsize = new IntegerUpDown { Minimum = 1, Width = 80 };
        public CheckBox checkbox_sync = new CheckBox { Content = Func.GetResource("OptionTrader.ColumnSync", "Same columns on both sides").ToString() };
        public CheckBox checkbox_symmetry = new CheckBox { Content = Func.GetResource("OptionTrader.ColumnSymmetry", "Mirror the sides").ToString() };

        public ColumnSettingWindow(TQuote tquote)
        {
            Title = Func.GetResource("OptionTrader.k0500", "Column Setting").ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;
            // The board keeps this window and opens it again with ShowDialog: closing only hides it.
            Closing += (sender, e) => { e.Cancel = true; Hide(); };

            if (colDatas.Count == 0)
            {
                foreach (DataGridTextColumn column in tquote.dataGrid_Call.Columns.OfType<DataGridTextColumn>())
                {
                    // One entry stands for the call side's CIV and the put side's PIV (ChangeColumnShowHide's "CIV/PIV").
                    string name = column.Header.ToString() == "CIV" ? "CIV/PIV" : column.Header.ToString();
                    DataGridColumn put = tquote.dataGrid_Put.Columns.FirstOrDefault(c => c.Header != null && c.Header.ToString() == name);
                    colDatas.Add(new ColumnData { Name = name, Call = column.Visibility == Visibility.Visible, Put = put == null || put.Visibility == Visibility.Visible });
                }
            }
            int_fontsize.Value = TQuote.fontsize;
            checkbox_sync.IsChecked = tquote.ColumnSync == "1";
            checkbox_symmetry.IsChecked = tquote.ColumnSymmetry == "1";

            DataGrid grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, ItemsSource = colDatas, MaxHeight = 400 };
            grid.Columns.Add(new DataGridTextColumn { Header = Func.GetResource("OptionTrader.ColumnName", "Column").ToString(), Binding = new Binding("Name"), IsReadOnly = true });
            grid.Columns.Add(new DataGridCheckBoxColumn { Header = "Call", Binding = new Binding("Call") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, NotifyOnSourceUpdated = true } });
            grid.Columns.Add(new DataGridCheckBoxColumn { Header = "Put", Binding = new Binding("Put") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, NotifyOnSourceUpdated = true } });
            // A ticked box has written its column's value: the board is told at once.
            grid.SourceUpdated += delegate { ChangeColumnShowHide(); };

            checkbox_sync.Click += delegate { ChangeColumnShowHide(); };
            checkbox_symmetry.Click += delegate { ChangeColumnShowHide(); };
            int_fontsize.ValueChanged += delegate
            {
                if (int_fontsize.Value.HasValue)
                    Func.SendMessage(this, Define.MessageType.Update, "", "OptionTrader_ChangeFontSize");
            };

            StackPanel font = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 5, 0, 0) };
            font.Children.Add(new TextBlock { Text = Func.GetResource("OptionTrader.FontSize", "Font size").ToString(), Margin = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center });
            font.Children.Add(int_fontsize);
            StackPanel root = new StackPanel { Margin = new Thickness(10) };
            root.Children.Add(grid);
            root.Children.Add(checkbox_sync);
            root.Children.Add(checkbox_symmetry);
            root.Children.Add(font);
            Content = root;
        }

        private void ChangeColumnShowHide()
        {
            Func.SendMessage(this, Define.MessageType.Update, "", "OptionTrader_ChangeColumnShowHide");
        }
    }
}
