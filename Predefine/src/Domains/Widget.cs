using System;
using System.Windows.Controls;
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Base of the workspace widgets: keeps the MDI window it sits in and its own event-platform
    /// channel, and hands the messages of that channel to OnEventPlatformMessage.
    /// </summary>
    public class Widget : UserControl, IWidget, IMasterWidget, IMasterOpenWidget, IAddNewTabWidget, IChannelObject, IDisposable
    {
        protected Guid channel;
        protected IMdiWindow mdiWindow;
        protected IEventPlatform eventPlatform;
        private bool _loaded;

        public Widget()
        {
            Loaded += (s, e) =>
            {
                if (_loaded) return;
                _loaded = true;
                OnFirstLoaded();
            };
        }

        public IMdiWindow MdiWindow { get { return mdiWindow; } }
        public IEventPlatformFactory EventPlatformFactory { get { return ServiceLocator.Current.GetInstance<IEventPlatformFactory>(); } }
        public IGobalSetting GobalSetting { get { return ServiceLocator.Current.GetInstance<IGobalSetting>(); } }
        public ICommonLogs Logger { get { return ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance(); } }

        public Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>
        /// Moves the widget to another channel: it leaves the old channel and listens on the new one.
        /// </summary>
        public virtual void SetChannelId(Guid guid)
        {
            eventPlatform?.Unsubscribe(OnEventPlatformMessage);
            channel = guid;
            eventPlatform = EventPlatformFactory.FetchEventPlatform(channel.ToString());
            eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        /// <summary>
        /// Tells the widget the MDI window it sits in.
        /// </summary>
        public virtual void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        public virtual void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            this.mdiWindow = mdiWindow;
            if (parameter is OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs) SetOpenParameter(openWidgetEventPlatformArgs);
        }

        public virtual void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
        }

        public virtual string GetSettingString()
        {
            return string.Empty;
        }

        public virtual void SetSettingString(string setting)
        {
        }

        /// <summary>
        /// Asks the workspace to open a widget for a symbol, with the price, quantity and account
        /// to start from; the workspace listens on MultiWidgetChannel.
        /// </summary>
        public void SendOpenWidget(string symbol, MenuGroupItems widget, string price = "", string quantity = "", string brokerId = "", string accountId = "", string exchange = "", SymbolType symbolType = default(SymbolType), bool syncSymbol = false)
        {
            var args = new OpenWidgetEventPlatformArgs(this, channel)
            {
                Args = widget,
                Symbol = symbol,
                BrokerId = brokerId,
                AccountId = accountId,
                SyncSymbol = syncSymbol,
                From = mdiWindow,
            };
            decimal p;
            if (decimal.TryParse(price, out p)) args.Price = p;
            int lots;
            if (int.TryParse(quantity, out lots)) args.Lots = lots;
            args.SetChannel(EventPlatformChannelEnum.MultiWidgetChannel);
            EventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
        }

        /// <summary>
        /// Sets the title the widget's tab shows (the workspace keeps a widget's title in its Tag).
        /// </summary>
        public void ChangeTitle(string title)
        {
            Tag = title;
        }

        protected virtual void OnFirstLoaded()
        {
        }

        protected virtual void OnEventPlatformMessage(object obj)
        {
        }

        public virtual void Dispose()
        {
            eventPlatform?.Unsubscribe(OnEventPlatformMessage);
            eventPlatform = null;
        }
    }

    /// <summary>
    /// A widget that shows one symbol. Opening it with a symbol looks the symbol up and shows it through
    /// ApplySymbol, which subclasses override and call.
    /// </summary>
    public class SimpleSymbolWidget : Widget
    {
        protected SymbolInfoBase symbolInfo;

        /// <summary>
        /// The code of the symbol last applied.
        /// </summary>
        public string Symbol { get; protected set; }
        public string Title { get; private set; }
        public ISymbolInfoService SymbolInfoService { get { return ServiceLocator.Current.GetInstance<ISymbolInfoService>(); } }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            if (openWidgetEventPlatformArgs != null && !string.IsNullOrEmpty(openWidgetEventPlatformArgs.Symbol))
            {
                SymbolInfoBase info = SymbolInfoService.GetSymbolInfo(openWidgetEventPlatformArgs.Symbol);
                if (info != null) ApplySymbol(info);
            }
        }

        /// <summary>A new tab given a symbol shows it; other parameters go to the base.</summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            base.SetNewTabParameter(mdiWindow, parameter);
            if (parameter is SymbolInfoBase symbolInfoBase) ApplySymbol(symbolInfoBase);
        }

        protected virtual void ApplySymbol(SymbolInfoBase symbolInfoBase)
        {
            if (symbolInfoBase == null) return;
            symbolInfo = symbolInfoBase;
            Symbol = symbolInfoBase.Symbol;
            ApplyTitle(symbolInfoBase.Name);
        }

        protected virtual void ApplyTitle(string title)
        {
            Title = title;
        }

        /// <summary>The trading account the widget works with, as the account selector or a linked widget hands it on.</summary>
        protected Puzzle.Predefine.Domains.Services.Order.TradingAccount tradingAccount;

        /// <summary>
        /// Takes the account a widget was opened with (its opener's account) and has the window's account
        /// selector choose it, so the window publishes that account on the channel and not its own first one.
        /// </summary>
        protected virtual void ApplyTradingAccount(Puzzle.Predefine.Domains.Services.Order.TradingAccount account)
        {
            tradingAccount = account;
            SelectTradingAccountInWindow();
        }

        /// <summary>An account applied before the widget was placed is chosen once the window is known.</summary>
        public override void SetMdiWindow(IMdiWindow mdiWindow)
        {
            base.SetMdiWindow(mdiWindow);
            SelectTradingAccountInWindow();
        }

        /// <summary>
        /// As the quote widgets do it: the window records the account as "BrokerId-AccountId" for this widget,
        /// and the symbol's product has the selector keep the accounts that trade it and pick the recorded one.
        /// </summary>
        private void SelectTradingAccountInWindow()
        {
            IMdiWindow window = mdiWindow;
            if (tradingAccount == null || window == null) return;
            window.SetProductForDefaultAccount(symbolInfo?.ClassTypeInfo, this);
            window.SetSelectedAccount(tradingAccount.BrokerId + "-" + tradingAccount.AccountId, false);
        }
    }
}
