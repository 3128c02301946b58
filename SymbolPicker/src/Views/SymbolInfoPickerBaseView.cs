/*
 * Base view for symbol pickers that reacts to messages on its own event-platform channel. On load,
 * and again whenever a RawClassInfo notice arrives while no class is held, it publishes a
 * GetRawClassInfo request; an OptionsPicker message carrying a ClassTypeInfo then stores that
 * class on the view model. ShowSymbolPicker messages are handled only while the view is visible.
 * They either queue symbols into the static strategyItems list of SymbolInfoPickerView, skipping
 * duplicates, or deliver the current selection. In product-selector mode the selection is relayed
 * to the owning window; otherwise it is fired as an option strategy combination.
 */
using I4Framework;
using Puzzle.Predefine.Define;
using static I4Framework.Define;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TCoreAPI;

namespace SymbolPicker.Views
{
    public class SymbolInfoPickerBaseView : BaseUserControl
    {
        /// <summary>
        /// Backing field for the cast view model, filled on first access.
        /// </summary>
        SymbolInfoPickerBaseViewModel symbolInfoPickerBaseViewModel;
        /// <summary>
        /// Lazily casts the inherited viewModel. If it is not a SymbolInfoPickerBaseViewModel, the
        /// field stays null and the cast is retried on every access.
        /// </summary>
        SymbolInfoPickerBaseViewModel SymbolInfoPickerBaseViewModel
        {
            get
            {
                if (symbolInfoPickerBaseViewModel == null)
                {
                    symbolInfoPickerBaseViewModel = viewModel as SymbolInfoPickerBaseViewModel;
                }

                return symbolInfoPickerBaseViewModel;
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Requests class info only when none is set yet. The request goes out with this view's
            // channel, switched to GetRawClassInfo.
            if (SymbolInfoPickerBaseViewModel.ClassInfo == null)
            {
                EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, channel);
                eventPlatformArgs.SetChannel(EventPlatformChannelEnum.GetRawClassInfo);
                eventPlatform.Publish(eventPlatformArgs);
            }
        }

        protected override void OnEventPlatformMessage(object message)
        {
            try
            {
                if (message is EventPlatformArgs evepta)
                {
                    // Messages for other pickers travel on the same platform, so only those whose
                    // Guid equals this view's channel id are handled.
                    if (evepta.Guid == GetChannelId())
                    {
                        switch (evepta.EventPlatformChannel)
                        {
                            case EventPlatformChannelEnum.ShowSymbolPicker:
                                {
                                    // Hidden pickers ignore ShowSymbolPicker, so only the visible
                                    // one acts on it.
                                    if (this.Visibility == Visibility.Visible)
                                    {
                                        if (evepta.Args is string str)
                                        {
                                            // The string arguments "AddAll" and "Add" add symbols
                                            // to the shared list. Any non-string argument means
                                            // the selection is delivered instead.
                                            if (str == "AddAll")
                                            {
                                                // Only a List<SymbolInfoBase> result is used; any
                                                // other result type adds nothing.
                                                var obj = viewModel.GetAllSymbol();
                                                if (obj != null)
                                                {
                                                    if (obj is List<SymbolInfoBase> symbolInfos)
                                                    {
                                                        foreach (SymbolInfoBase symbolInfo in symbolInfos)
                                                        {
                                                            // Each symbol gets one callback at ContextIdle
                                                            // priority. The foreach variable is fresh per
                                                            // iteration in C#, so each callback adds its own
                                                            // symbol.
                                                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                                            {
                                                                try
                                                                {
                                                                    // The duplicate check runs inside the callback,
                                                                    // against the list as it stands then, so repeats
                                                                    // within one batch are also skipped. Two items count
                                                                    // as the same when their Symbol values are equal by
                                                                    // ==.
                                                                    var isExit = false;

                                                                    foreach (var strategyItem in SymbolInfoPickerView.strategyItems)
                                                                    {
                                                                        if (strategyItem.Symbol == symbolInfo.Symbol)
                                                                        {
                                                                            isExit = true;
                                                                            break;
                                                                        }
                                                                    }

                                                                    if (!isExit) SymbolInfoPickerView.strategyItems.Add(new StrategyItem(symbolInfo));
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Logger.Exception(this, ex);
                                                                }
                                                            }));
                                                        }
                                                    }
                                                }
                                            }
                                            else if (str == "Add")
                                            {
                                                // GetSelected may yield one symbol or a list. Each
                                                // case queues adds the same way AddAll does.
                                                var obj = viewModel.GetSelected();
                                                if (obj != null)
                                                {
                                                    if (obj is SymbolInfoBase symbolInfo)
                                                    {
                                                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                                        {
                                                            try
                                                            {
                                                                var isExit = false;

                                                                foreach (var strategyItem in SymbolInfoPickerView.strategyItems)
                                                                {
                                                                    if (strategyItem.Symbol == symbolInfo.Symbol)
                                                                    {
                                                                        isExit = true;
                                                                        break;
                                                                    }
                                                                }

                                                                if (!isExit) SymbolInfoPickerView.strategyItems.Add(new StrategyItem(symbolInfo));
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Logger.Exception(this, ex);
                                                            }
                                                        }));

                                                    }
                                                    else if (obj is List<SymbolInfoBase> symbolInfos)
                                                    {
                                                        foreach (SymbolInfoBase selectedInfo in symbolInfos)
                                                        {
                                                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                                            {
                                                                try
                                                                {
                                                                    var isExit = false;

                                                                    foreach (var strategyItem in SymbolInfoPickerView.strategyItems)
                                                                    {
                                                                        if (strategyItem.Symbol == selectedInfo.Symbol)
                                                                        {
                                                                            isExit = true;
                                                                            break;
                                                                        }
                                                                    }

                                                                    if (!isExit) SymbolInfoPickerView.strategyItems.Add(new StrategyItem(selectedInfo));
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Logger.Exception(this, ex);
                                                                }
                                                            }));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A bool argument sets only IsAddNewTab. A
                                            // List<object> supplies IsAddNewTab at index 0 and
                                            // AddType at index 1; a wrong type or a short list
                                            // throws, the outer catch logs it, and nothing is
                                            // delivered.
                                            if (evepta.Args is bool flag)
                                            {
                                                IsAddNewTab = flag;
                                            }
                                            else if (evepta.Args is List<object> valuePairs)
                                            {
                                                IsAddNewTab = (bool)valuePairs[0];
                                                AddType = (int)valuePairs[1];
                                            }

                                            var selectedSymbolInfos = viewModel.GetSelected();

                                            // Multiple and Square modes deliver only a list of
                                            // exactly two symbols; with three selected, the
                                            // handler returns without sending. A selection that is
                                            // not a list passes both checks.
                                            if (viewModel.SelectionType == SelectionTypeEnum.Multiple)
                                            {
                                                if (selectedSymbolInfos is List<SymbolInfoBase> list)
                                                {
                                                    if (list != null && list.Count != 2)
                                                    {
                                                        return;
                                                    }
                                                }
                                            }

                                            if (viewModel.SelectionType == SelectionTypeEnum.Square)
                                            {
                                                if (selectedSymbolInfos is List<SymbolInfoBase> list)
                                                {
                                                    if (list != null && list.Count != 2)
                                                    {
                                                        return;
                                                    }
                                                }
                                            }

                                            if (selectedSymbolInfos != null)
                                            {
                                                // In product-selector window mode, delivery is
                                                // deferred to the dispatcher at Normal priority. The
                                                // selection is relayed and then the hosting window
                                                // closes.
                                                if (viewModel.ProductSelectorWindowMode)
                                                {
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                                    {
                                                        try
                                                        {
                                                            var currWindow = Window.GetWindow(this);
                                                            // The relay channel name includes the hosting
                                                            // window's hash code, tying the reply to that window
                                                            // instance. Sending happens before Close, while the
                                                            // window still exists.
                                                            this.SendMessage(MessageType.Relay, selectedSymbolInfos, "SymbolPickerReturn_" + currWindow.GetHashCode());
                                                            currWindow.Close();
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Logger.Exception(this, ex);
                                                        }
                                                    }));
                                                }
                                                else
                                                {
                                                    // Outside window mode the selection is fired on the
                                                    // AddOptionStrategyCombination channel.
                                                    FireSymbolSelectedEvent(selectedSymbolInfos, EventPlatformChannelEnum.AddOptionStrategyCombination);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;

                            case EventPlatformChannelEnum.RawClassInfo:
                                // A RawClassInfo notice while ClassInfo is still null repeats the
                                // request sent in OnLoaded.
                                if (this.SymbolInfoPickerBaseViewModel.ClassInfo == null)
                                {
                                    EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, channel);
                                    eventPlatformArgs.SetChannel(EventPlatformChannelEnum.GetRawClassInfo);
                                    eventPlatform.Publish(eventPlatformArgs);
                                }
                                break;

                            case EventPlatformChannelEnum.OptionsPicker:
                                {
                                    // An argument that is not a ClassTypeInfo, null included,
                                    // leaves the current ClassInfo unchanged.
                                    var classTypeInfo = evepta.Args as ClassTypeInfo;
                                    if (classTypeInfo != null)
                                    {
                                        this.SymbolInfoPickerBaseViewModel.ClassInfo = classTypeInfo;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during handling, including failed argument casts, is logged and
                // the message is dropped.
                Logger.Exception(this, ex);
            }
        }
    }
}
