/*
 * User control that holds an order report and a fills report and passes account-filter messages on
 * to them. On construction it subscribes to the event platform of the channel returned by
 * TryGetChannel, and SetChannelId moves that subscription whenever the channel changes. An
 * incoming message is handled only when its Guid equals the current channel and its channel enum
 * is the filter-account value. FilterAccount then republishes the account list on each child
 * report's own channel. Dispose tears down the view model and both reports, and no setting string
 * is saved or restored.
 */
using OrderFills.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace OrderFills.Views
{
    /// <summary>
    /// OrderFillsView.xaml 的互動邏輯
    /// </summary>
    public partial class OrderFillsView : UserControl, IMasterWidget, IChannelObject
    {
        public Window ParentFloatingWindow { get; set; }
        private IMdiWindow _mdiWindow = null;
        /// <summary>
        /// Still Guid.Empty when the constructor checks it, so the constructor always assigns a
        /// channel.
        /// </summary>
        private Guid channel = Guid.Empty;
        private OrderFillsViewModel _viewModel = null;
        private IEventPlatform eventPlatform;
        private IEventPlatform eventPlatformFilterAccount;
        public string ServiceGUID { get; } = Guid.NewGuid().ToString();
        public OrderFillsView()
        {
            InitializeComponent();
            // The as-cast yields null when DataContext is not an OrderFillsViewModel.
            _viewModel = this.DataContext as OrderFillsViewModel;
            // channel初始在widget的GUID
            if (channel == Guid.Empty)
            {
                // Depends on OrderFillsModule.OnInitialized having set EventPlatform, since
                // SetChannelId fetches the platform through it.
                this.SetChannelId(this.TryGetChannel());
            }
        }
        public IMdiWindow MdiWindow => _mdiWindow;
        public void Dispose()
        {
            _viewModel.Dispose();
            reportView.Dispose();
            fillreportView.Dispose();
        }
        public Guid GetChannelId()
        {
            return this.channel;
        }

        public void SetChannelId(Guid channel)
        {
            this.channel = channel;
            // The handler is detached from the previous channel first so it never listens on two
            // channels at once; on the first call eventPlatform is null and the ?. skips this.
            this.eventPlatform?.Unsubscribe(this.OnEventPlatformMessage);
            this.eventPlatform = OrderFillsModule.EventPlatform.FetchEventPlatform(this.channel.ToString());
            this.eventPlatform.Subscribe(this.OnEventPlatformMessage);
        }
        private void OnEventPlatformMessage(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs args)
                {
                    // A message for another channel is ignored even if this platform delivers it.
                    if (args.Guid == this.GetChannelId())
                    {
                        switch (args.EventPlatformChannel)
                        {
                            case EventPlatformChannelEnum.EventPlatformChannel_FilterAccount:
                                this.FilterAccount(obj);
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Forwards the account list to the order report and to the fills report by publishing on
        /// each report's own channel, under the name each listens for, not on this view's channel.
        /// Arguments that are not a list of strings are dropped.
        /// </summary>
        private void FilterAccount(object obj)
        {
            if (obj is EventPlatformArgs eps)
            {
                if ((eps.Args as List<string>) is List<string> list)
                {
                    Guid guid = this.reportView.GetChannelId();
                    IEventPlatform eventPlatform = OrderFillsModule.EventPlatform.FetchEventPlatform(guid.ToString());
                    // When no platform comes back for the order report's channel, only that
                    // publish is skipped and the fills report is still sent the list.
                    if (eventPlatform != null)
                    {
                        // The args carry this view as sender and the target report's channel as
                        // Guid, not this view's channel.
                        var args = new EventPlatformArgs(this, guid)
                        {
                            Args = list
                        };
                        args.SetChannel(EventPlatformChannelEnum.FilterAccount);
                        eventPlatform.Publish(args);
                    }
                    Guid fillsGuid = this.fillreportView.GetChannelId();
                    var fillsArgs = new EventPlatformArgs(this, fillsGuid) { Args = list };
                    fillsArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_FilterAccount);
                    OrderFillsModule.EventPlatform.FetchEventPlatform(fillsGuid.ToString())?.Publish(fillsArgs);
                }
            }
        }
        /// <summary>
        /// Always returns an empty string and SetSettingString ignores its input, so this widget
        /// keeps no state between sessions.
        /// </summary>
        public string GetSettingString()
        {
            return string.Empty;
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            // Stored only so the MdiWindow property can return it.
            this._mdiWindow = mdiWindow;
        }

        public void SetSettingString(string setting)
        {

        }
    }
}
