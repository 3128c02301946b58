/*
 * Code-behind for one entry of the symbol history list; its delete button removes the entry from
 * the parent ListBox and drops its symbol from the comma-separated HistorySymbol value in the user
 * settings file.
 */
using SymbolSearch.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace SymbolSearch.Views
{
    /// <summary>
    /// SymbolItem.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolItem : UserControl
    {
        public SymbolItemViewModel viewModel;

        public SymbolItem()
        {
            InitializeComponent();
            viewModel = this.DataContext as SymbolItemViewModel;
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // Any exception is swallowed; if the write fails, the entry is gone from the list but
            // stays in the file.
            try
            {
                (this.Parent as ListBox).Items.Remove(this);
                var arrHistory = Util.ReadString("SymbolSearch", "HistorySymbol", "", SymbolSearchControl.user_setting_file, "utf-8", 1024).Split(',').ToList();
                // List.Remove drops only the first match, so a duplicated symbol keeps its other
                // copies.
                arrHistory.Remove(viewModel.Symbol);
                Util.WriteString("SymbolSearch", "HistorySymbol", string.Join(",", arrHistory), SymbolSearchControl.user_setting_file, "utf-8");
            }
            catch
            {
            }
        }
    }
}
