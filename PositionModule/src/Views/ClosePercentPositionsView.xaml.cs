/*
 * User control that receives position data on an event platform channel and publishes a chosen
 * quantity or percentage back on the same channel. On load it fetches the platform for its channel
 * Guid and subscribes. Messages on that channel carrying PositionViewData, or null, update the
 * view model's PositionViewData. The action button publishes either the assigned quantity or the
 * percentage as a fraction. Dispose runs when the control is unloaded outside any window; it
 * unsubscribes and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Order;
using PositionModule.DataStruct;
using PositionModule.ViewModels;

namespace PositionModule.Views
{
    /// <summary>
    /// ClosePercentPositionsView.xaml 的交互逻辑
    /// </summary>
    public partial class ClosePercentPositionsView : UserControl, IDisposable
    {
        private Guid channel;
        private readonly IOrderService orderService;
        private readonly IEventPlatformFactory eventPlatformFactory;
        private readonly ClosePercentPositionsViewModel viewModel;
        private IEventPlatform eventPlatform;

        public ClosePercentPositionsView(IOrderService orderService, IEventPlatformFactory eventPlatformFactory)
        {
            // Handlers are attached before InitializeComponent. viewModel is whatever DataContext
            // holds afterwards, cast with as.
            this.Loaded += UserControl_Loaded;
            this.Unloaded += ClosePercentPositionsView_Unloaded;

            InitializeComponent();

            this.viewModel = this.DataContext as ClosePercentPositionsViewModel;
            this.orderService = orderService;
            this.eventPlatformFactory = eventPlatformFactory;
        }

        private void ClosePercentPositionsView_Unloaded(object sender, RoutedEventArgs e)
        {
            // An unload while still inside a window keeps the subscription; disposal happens only
            // once the control has no window.
            if (Window.GetWindow(this) == null)
            {
                this.Dispose();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PART_Popup.IsOpen = !PART_Popup.IsOpen;
        }

        private void PART_QtyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the quantity box closes the popup.
            if (e.Key == Key.Return)
            {
                PART_Popup.IsOpen = false;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribes only once: eventPlatform stays set after the first load, so later Loaded
            // events do nothing until Dispose clears it.
            if (this.eventPlatform == null)
            {
                this.channel = this.TryGetChannel();
                this.eventPlatform = this.eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
                this.eventPlatform.Subscribe(OnEventPlatformMessage);
            }
        }

        private void OnEventPlatformMessage(object obj)
        {
            // Messages for other channels are ignored, and Args of any other type leave the view
            // model unchanged.
            if (obj is EventPlatformArgs epargs && epargs.Guid == this.channel)
            {
                if (epargs.Args is PositionViewData data)
                {
                    this.viewModel.PositionViewData = data;
                }
                else if (epargs.Args == null)
                {
                    this.viewModel.PositionViewData = null;
                }

            }
        }

        private void PART_ActionButton_Click(object sender, RoutedEventArgs e)
        {

            if (this.eventPlatform != null)
            {
                var args = new EventPlatformArgs(this, this.channel);
                // Exactly one of AssignQty and Percent must be non-zero; if both are zero or both
                // are set, nothing is published. A Percent of 25 is converted through its string
                // form to decimal and sent as 0.25m.
                if (this.viewModel.AssignQty != 0 && this.viewModel.Percent == 0)
                {
                    args.Args = this.viewModel.AssignQty;
                }
                else if (this.viewModel.Percent != 0 && this.viewModel.AssignQty == 0)
                {
                    args.Args = decimal.Parse(this.viewModel.Percent.ToString()) / 100m;
                }
                else
                {
                    return;
                }
                this.eventPlatform.Publish(args);
            }
        }

        /// <summary>
        /// Clearing eventPlatform lets a later Loaded subscribe again.
        /// </summary>
        public void Dispose()
        {
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(OnEventPlatformMessage);
                this.eventPlatform = null;
            }
            this.viewModel.Dispose();
        }
    }
}
