/*
 * Code-behind for a call/put item whose header text depends on its Tag. It takes its view model
 * from the DataContext at construction, and on load it copies the Tag into that view model and
 * picks a localized header.
 */
using PositionTracker.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PositionTracker.Views
{
    /// <summary>
    /// CallPutItem.xaml 的交互逻辑
    /// </summary>
    public partial class CallPutItem : UserControl
    {
        public CallPutItemViewModel viewModel;
        public CallPutItem()
        {
            InitializeComponent();
            // Null if the DataContext is not a CallPutItemViewModel, which would make
            // UserControl_Loaded throw.
            viewModel = (this.DataContext as CallPutItemViewModel);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.Tag = this.Tag.ToString();
            // For example, Tag "Future" gives the header from resource PositionTracker.Future,
            // while an unknown tag is shown as is. A null Tag throws at the ToString call above.
            if (this.Tag.ToString() == "Underlying")
                viewModel.Header = I4Framework.Func.GetResource("PositionTracker.Underlying", "标的").ToString();
            else if (this.Tag.ToString() == "Future")
                viewModel.Header = I4Framework.Func.GetResource("PositionTracker.Future", "合成期货").ToString();
            else if (this.Tag.ToString() == "Option")
                viewModel.Header = I4Framework.Func.GetResource("PositionTracker.Option", "期权").ToString();
            else
                viewModel.Header = this.Tag.ToString();
        }
    }
}
