/*
 * Backs the stocks class-type picker. Its OK, Cancel and Apply handlers work like the futures
 * picker's, firing the view model's selection on the AddNewTab channel with IsMerge, but it has no
 * expand or collapse buttons and captures no synchronization context.
 */
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using SymbolPicker.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SymbolPicker.Views
{
    /// <summary>
    /// StocksClassTypeInfoPickerView.xaml 的交互逻辑
    /// </summary>
    public partial class StocksClassTypeInfoPickerView : BaseUserControl
    {
        private StocksClassTypeInfoPickerViewModel _viewModel = null;

        public StocksClassTypeInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            this.InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;

            viewModel = this.DataContext as StocksClassTypeInfoPickerViewModel;
            // This is the same DataContext cast as viewModel, kept with its concrete type so the
            // handlers can read IsMerge. If the DataContext is another type, both are null.
            _viewModel = this.DataContext as StocksClassTypeInfoPickerViewModel;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.ProductSelectorWindowMode)
            {
                Window.GetWindow(this).Close();
            }
            else
            {
                object obj = viewModel.GetSelected();
                if (obj != null)
                {
                    this.FireSymbolSelectedEvent(obj, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
                }

                // This closes the picker even when GetSelected returned null.
                this.MdiChildClose(false);

                mdiWindow.HideSearchMask();
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.ProductSelectorWindowMode)
            {
                // In window mode, Cancel closes the MDI child first and then the hosting window.
                this.MdiChildClose(true);
                Window.GetWindow(this).Close();
            }
            else
            {
                this.MdiChildClose(true);
            }
        }

        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            // The picker stays open, so Apply can fire the selection repeatedly.
            object obj = viewModel.GetSelected();
            if (obj != null)
            {
                this.FireSymbolSelectedEvent(obj, EventPlatformChannelEnum.AddNewTab, _viewModel.IsMerge);
            }
        }
    }
}
