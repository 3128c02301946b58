/*
 * Widget code-behind that connects the grid and the two conversion buttons to the view model. The
 * constructor takes the view model from DataContext, subscribes it to order-service events and
 * captures the SynchronizationContext that the view model posts grid changes to. The first load
 * triggers one position query, and Dispose unsubscribes.
 */
using Prism.Events;
using Prism.Ioc;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace PositionCoveredConvert.Views
{
    /// <summary>
    /// PositionCoveredConvertView.xaml 的交互逻辑
    /// </summary>
    public partial class PositionCoveredConvertView : Puzzle.Predefine.Domains.Widget
    {
        private bool needReloadOnLoaded = true;
        public PositionCoveredConvertView()
        {
            InitializeComponent();
            // DataContext must already hold the view model; otherwise the as cast yields null and
            // the next line throws.
            viewModel = this.DataContext as ViewModels.PositionCoveredConvertViewModel;
            viewModel.view = this;
            viewModel.SetService();
            // Must be captured on the UI thread, because order-service callbacks post every change
            // to positionDatas through it.
            sync=System.Threading.SynchronizationContext.Current;
            myDataGrid.ItemsSource = viewModel.positionDatas;

        }
        protected override void OnEventPlatformMessage(object obj)
        {
            var eventArgs = obj as EventPlatformArgs;

            // Messages are ignored unless they target this widget's channel; a matching message
            // needs no further handling.
            if (eventArgs == null) return;

            // If the incoming channel doesn't match this widget's channel we can return
            if (eventArgs.Guid != base.channel)
                return;
        }

        public override string GetSettingString()
        {
            return string.Empty;
        }

        public override void SetSettingString(string setting)
        {
            
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            
        }

        public override void Dispose()
        {
            try
            {
                base.Dispose();
                // Detaches the handlers that SetService added in the constructor.
                viewModel.UnSetService();
            }
            catch (Exception ex)
            {
                base.Logger.Error(this, ex);
            }
        }
        protected override void OnFirstLoaded()
        {
            base.OnFirstLoaded();
            // Deferred to ContextIdle so the query runs after pending rendering and loading work;
            // the flag limits it to one reload.
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle
                , new ThreadStart(() =>
                {
                    if (this.needReloadOnLoaded)
                    {
                        this.needReloadOnLoaded = false;
                        viewModel.ReloadPosition();
                    }
                }));
        }

        private ViewModels.PositionCoveredConvertViewModel viewModel;
        public System.Threading.SynchronizationContext sync;
        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void myDataGrid_Selectionhanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btn_convertToNormal_Click(object sender, RoutedEventArgs e)
        {
            // Strategy 8 restores covered positions to normal, using the Covered quantity.
            this.viewModel.Send(8);

        }

        private void btn_convertToCovered_Click(object sender, RoutedEventArgs e)
        {
            // Strategy 7 converts to covered, using the AvailableQty quantity.
            this.viewModel.Send(7);
        }
    }
}
