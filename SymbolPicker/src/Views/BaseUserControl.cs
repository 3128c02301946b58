using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using SymbolPicker.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SymbolPicker.Views
{
    /// <summary>
    /// Base of the picker views: the channel and event platform the picker listens and answers on,
    /// the MDI window that hosts it, its view model, and the calls that return the selection and
    /// close the picker.
    /// </summary>
    public class BaseUserControl : UserControl, IChannelObject, IMdiChildAppendContent
    {
        protected Guid channel = Guid.Empty;
        protected IMdiWindow mdiWindow;
        protected IEventPlatform eventPlatform;
        protected IEventPlatformFactory eventPlatformFactory;
        protected BaseViewModel viewModel;
        protected int AddType;

        public bool IsAddNewTab { get; set; }
        public bool IsAppendContent { get; set; }

        public BaseUserControl()
        {
            Loaded += (s, e) =>
            {
                // In a product selector window the window switches the picker to window mode, names the symbols
                // to preselect, filters the exchanges and enables select-all (each group + the window's hash code).
                Window window = Window.GetWindow(this);
                if (window != null)
                    foreach (string group in new[] { "SwitchProductSelectorWindowMode_", "ProductSelectorWindowMode_SelectSymbol_", "ExchangeSearch_FilterSymbolType_", "SymbolPicker_EnableSelectAll_" })
                        Func.RegisterMessage(this, group + window.GetHashCode(), false);
                RegisterPickerFlags();
                OnLoaded();
            };
            Unloaded += (s, e) => Func.UnRegisterAllMessage(this);
        }

        /// <summary>
        /// Window mode: the picker answers its window (SymbolPickerReturn_) instead of its channel. The window
        /// may name the class to pick from and the selection type. In a mask, the MDI window's picker flags.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (viewModel == null)
                return;
            if (MsgData is List<string> symbols && Group.ToString().StartsWith("ProductSelectorWindowMode_SelectSymbol_"))
                viewModel.DefaultSelectSymbolList = symbols;
            else if (MsgData is bool enableSelectAll && Group.ToString().StartsWith("SymbolPicker_EnableSelectAll_"))
                viewModel.SelectAllVisibility = enableSelectAll ? Visibility.Visible : Visibility.Collapsed;
            else if (MsgData is List<SymbolType> symbolTypes && Group.ToString().StartsWith("ExchangeSearch_FilterSymbolType_") && viewModel is SymbolInfoPickerViewModel pickerViewModel)
                pickerViewModel.FilterExchangeInfos(symbolTypes);
            else if (MsgData is bool showMonth && Group.ToString().StartsWith("EnableSymbolPickerShowMonth_"))
            {
                viewModel.ShowMonth = showMonth;
                viewModel.ShowMonthItem();
            }
            else if (MsgData is bool enableMerge && Group.ToString().StartsWith("EnableSymbolPickerMerge_"))
                viewModel.VisibilityMerge = enableMerge ? Visibility.Visible : Visibility.Collapsed;
            else if (MsgData is bool mergePortfolio && Group.ToString().StartsWith("SymbolPickerMergePortfolio_"))
                viewModel.MergeUseProtfolio = mergePortfolio;
            else if (MsgData is bool isMerge && Group.ToString().StartsWith("CheckSymbolPickerMerge_"))
                viewModel.IsMerge = isMerge;
            else if (MsgData is bool filterByTradableTime && Group.ToString().StartsWith("SymbolPickerFilterByTradableTime_"))
                viewModel.FilterByTradableTime = filterByTradableTime;
            if (!Group.ToString().StartsWith("SwitchProductSelectorWindowMode_"))
                return;
            viewModel.ProductSelectorWindowMode = true;
            if (MsgData is Tuple<ExchangeInfo, ClassTypeInfo, int> tuple)
            {
                viewModel.SelectionType = tuple.Item3;
                // A named class is the one to pick from: the exchange and class choice is hidden.
                if (tuple.Item2 != null && viewModel is SymbolInfoPickerBaseViewModel symbolInfoPickerViewModel)
                {
                    symbolInfoPickerViewModel.ClassInfo = tuple.Item2;
                    viewModel.VisibilityExchange = viewModel.VisibilityClassType = Visibility.Collapsed;
                }
            }
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnEventPlatformMessage(object message)
        {
        }

        public Guid GetChannelId()
        {
            return channel;
        }

        public void SetChannelId(Guid channelId)
        {
            if (eventPlatform != null)
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            channel = channelId;
            eventPlatform = eventPlatformFactory.FetchEventPlatform(channel.ToString());
            eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
            RegisterPickerFlags();
        }

        /// <summary>
        /// The window sends its MenuContext's picker flags right after SetMdiWindow (and PositionTracker its tab's merge state
        /// when it loads), each group + the window's hash code: months shown, merge shown, from the portfolio and
        /// checked, trading-time filter.
        /// </summary>
        private void RegisterPickerFlags()
        {
            if (mdiWindow != null)
                foreach (string group in new[] { "EnableSymbolPickerShowMonth_", "EnableSymbolPickerMerge_", "SymbolPickerMergePortfolio_", "CheckSymbolPickerMerge_", "SymbolPickerFilterByTradableTime_" })
                    Func.RegisterMessage(this, group + mdiWindow.GetHashCode(), false);
        }

        public virtual void ResetState()
        {
            viewModel.ResetState();
        }

        public virtual void SetFocus()
        {
        }

        /// <summary>Sends the selection on the picker's channel (or to its window when it has no platform).</summary>
        protected void FireSymbolSelectedEvent(object args, EventPlatformChannelEnum eventPlatformChannelEnum, bool isMerge = false)
        {
            AddNewTabEventPlatformArgs eventPlatformArgs = new AddNewTabEventPlatformArgs(this, channel)
            {
                Args = args,
                IsAddNewTab = IsAddNewTab,
                AddType = AddType,
                IsMergeTab = isMerge
            };
            eventPlatformArgs.SetChannel(eventPlatformChannelEnum);
            if (eventPlatform != null)
                eventPlatform.Publish(eventPlatformArgs);
            else if (mdiWindow != null)
                mdiWindow.SendMessage(eventPlatformArgs);
        }

        /// <summary>Closes the picker: its mask when it is shown as appended content, else its window.</summary>
        protected void MdiChildClose(bool isCancel = false)
        {
            if (mdiWindow == null)
                return;
            if (IsAppendContent)
                mdiWindow.CloseMask(isCancel);
            else
                mdiWindow.CloseMdiWindow();
        }

        protected void SendMessage(Define.MessageType msgType, object data, string group)
        {
            Func.SendMessage(this, msgType, data, group);
        }
    }
}
