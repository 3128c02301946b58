/*
 * Code-behind of the AutoHedge widget: it joins an event-platform channel when first loaded and
 * forwards messages for that channel to its view model. A SymbolInfoBase sets the view model's
 * SymbolInfo, while a list of ClassTypeInfo sets MonitorSecurity from its first item. Focusing the
 * symbol text box publishes a request to open the symbol-search widget tied to this channel. It
 * also supplies the channel ID, MDI window and empty settings the widget host asks for.
 */
using AutoHedgeModule.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AutoHedgeModule.Views
{
    /// <summary>
    /// AutoHedgeView.xaml 的互動邏輯
    /// </summary>
    public partial class AutoHedgeView : UserControl, IMasterWidget
    {
        private Guid channel = Guid.Empty;
        private  IEventPlatformFactory _eventPlatformFactory;
        private  IEventPlatform _eventPlatform;
        private AutoHedgeViewModel _viewModel;
        private IMdiWindow mdiWindow;

        public AutoHedgeView(IEventPlatformFactory eventPlatformFactory,ISymbolInfoService symbolInfoService)
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(UserControl_Loaded);
            // Read once right after InitializeComponent; a DataContext set later is not seen by
            // this field.
            _viewModel = this.DataContext as AutoHedgeViewModel;
            _eventPlatformFactory = eventPlatformFactory;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, so the channel is looked up only while still
            // Guid.Empty, and a channel already given through SetChannelId is kept.
            if (channel == Guid.Empty)
            {
                FrameworkElement fm = this as FrameworkElement;
                SetChannelId(fm.TryGetChannel());
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnEventPlatformMessage(object obj)
        {

            var args = obj as EventPlatformArgs;
            if (args != null)
            {
                // Only messages whose Guid matches this widget's channel are handled, so other
                // widgets' selections are ignored.
                if (args.Guid == this.channel && args.EventPlatformChannel == EventPlatformChannelEnum.HedgeNewExtendOrderSymbol)
                {
                    var console = args.Args as SymbolInfoBase;
                    if (console != null)
                    {
                        _viewModel.SymbolInfo = console;
                        return;
                    }
                }else if (args.Guid == this.channel && args.EventPlatformChannel == EventPlatformChannelEnum.HedgeNewExtendOrder_SelectionList)
                {
                    var popupSelectionList = args.Args as List<ClassTypeInfo>;
                    if (popupSelectionList != null && popupSelectionList.Count > 0)
                    {
                        // Only the first security of the selection is used.
                        ClassTypeInfo cti = popupSelectionList[0];
                        _viewModel.MonitorSecurity = cti;
                    }
                }
            }
        }

        public IMdiWindow MdiWindow
        {
            get { return mdiWindow; }
        }

        /// <summary>
        /// Removes the message subscription; the view model is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_eventPlatform != null)
            {
                _eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            _eventPlatformFactory = null;
            
        }

        public Guid GetChannelId()
        {
            return channel;
        }

        public string GetSettingString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Unsubscribes from the previous platform first, so changing channels leaves a single
        /// subscription; the platform is fetched by the channel's string form.
        /// </summary>
        public void SetChannelId(Guid channel)
        {
            if (_eventPlatform != null)
            {
                _eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }

            this.channel = channel;
            _eventPlatform = _eventPlatformFactory.FetchEventPlatform(channel.ToString());
            _eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        public void SetSettingString(string setting)
        {

        }

        /// <summary>
        /// Published on the open-widget channel, tagged with this widget's channel, so the opened
        /// search widget shares it.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var openWidgetArgs = new OpenWidgetEventPlatformArgs(this, this.channel)
            {
                Args = MenuGroupItems.PopUpTree_SymbolQuotePriceModule_SymbolSearchControl

            };
            openWidgetArgs.SetChannel(EventPlatformChannelEnum.OpenWidgetChannel_AddWidgetNotWorkSpace);
            _eventPlatformFactory.FetchEventPlatform(openWidgetArgs.EventPlatformChannel).Publish(openWidgetArgs);
        }

        /// <summary>
        /// Marks the hosted search content as appended and gives it this widget's MDI window, which
        /// is still null if SetMdiWindow has not run yet.
        /// </summary>
        private void Symbolsearchcontrol_Loaded(object sender, RoutedEventArgs e)
        {
            IMdiChildAppendContent mcac = this.symbolsearchcontrol.Content as IMdiChildAppendContent;
            if (mcac != null)
            {
                mcac.IsAppendContent = true;
                mcac.SetMdiWindow(mdiWindow);
            }
        }
    }
}
