/*
 * Code-behind for a month item that exposes its DataContext as a MonthItemViewModel, or as null
 * when the DataContext is another type.
 */
using PositionTracker.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace PositionTracker.Views
{
    /// <summary>
    /// MonthItem.xaml 的交互逻辑
    /// </summary>
    public partial class MonthItem : UserControl
    {
        public MonthItemViewModel viewModel;
        public MonthItem()
        {
            InitializeComponent();
            viewModel = (this.DataContext as MonthItemViewModel);
        }
    }
}
