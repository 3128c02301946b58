/*
 * Shows a chart for one main symbol with a fixed Volume indicator, saves its layout to a string
 * and restores it, and can follow symbol changes broadcast on a shared change-symbol channel. A
 * setting string that arrives before SymbolInfoService is ready is held in a field and applied
 * from the ServiceReady handler. Messages on the widget's own channel either open symbols in new
 * tabs or replace the current symbol, and they can also switch sync on or off. After the widget is
 * opened and on its first load, it publishes its current sync state back to its channel and window
 * at idle priority.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommonServiceLocator;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using SciChart.Charting.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Data.Model;
using TechnologyChart.DataStruct;
using TechnologyChart.Model;
using TechnologyChart.ViewModels;
using SciChart.Charting.Visuals.Axes;

namespace TechnologyChart.Views
{
    /// <summary>
    /// TrendChartView.xaml 的交互逻辑
    /// 主要思路参考：http://www.scichart.com/example/wpf-multiple-charts-with-synchronized-axes/
    /// </summary>
    public partial class TrendChartView : SimpleSymbolWidget
    {
        /// <summary>
        /// Holds a setting string that arrived while SymbolInfoService was not ready; empty means
        /// nothing is pending.
        /// </summary>
        private string settings = string.Empty;
        private IEventPlatform changeSymbolPlatform;

        /// <summary>
        /// While true, OnChangeSymbol is subscribed on changeSymbolPlatform; layouts save it as "1"
        /// or "0".
        /// </summary>
        private bool SyncSymbol;
        private readonly TrendChartViewModel viewModel;

        private bool isFirstLoad = true;
        public TrendChartView()
        {
            InitializeComponent();
            // The DataContext comes from InitializeComponent, so that call must run first; a
            // DataContext that is not a TrendChartViewModel leaves viewModel null.
            viewModel = DataContext as TrendChartViewModel;
            changeSymbolPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EVENTPLATFORM_CHANGE_SYMBOL);
            SymbolInfoService.ServiceReady += SymbolInfoService_ServiceReady;
        }

        private void SymbolInfoService_ServiceReady()
        {
            // Clearing the field after applying it stops a later ServiceReady from applying the
            // same setting again.
            if (!string.IsNullOrEmpty(settings))
            {
                ApplySettingString(settings);
                settings = string.Empty;
            }
        }

        protected override void ApplySymbol(SymbolInfoBase symbolInfo)
        {
            // This is a reference check: the same object returns early and adds no second Volume
            // indicator, but an equal yet distinct instance is applied again.
            if (ReferenceEquals(viewModel.ChartViewModel.MainSymbolInfo, symbolInfo))
            {
                return;
            }
            base.ApplySymbol(symbolInfo);
            // Invoke runs synchronously on the UI thread, so a caller on an event thread waits
            // until the main symbol and its undeletable, AliceBlue-stroked Volume series are in
            // place.
            this.Dispatcher.Invoke(() =>
            {
                viewModel.ApplyMainSymbol(symbolInfo);
                var seriesViewModels = viewModel.ChartViewModel.AddTechnical(IndicatorTypeEnum.Volume);
                seriesViewModels.CanDelete = false;
                seriesViewModels.GetRenderableSeriesViewModels()[0].Stroke = Colors.AliceBlue;
            });
        }

        public override void Dispose()
        {
            SymbolInfoService.ServiceReady -= SymbolInfoService_ServiceReady;
            base.Dispose();
            // Unsubscribe is called whether or not sync was on.
            changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
            viewModel.Release();
        }

        public override string GetSettingString()
        {
            // A null layout yields an empty string, which SetSettingString ignores on restore.
            var setting = viewModel.ChartViewModel.GetLayoutSave();
            if (setting == null)
            {
                return string.Empty;
            }
            // Tag is read inside Invoke because it belongs to the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                if (Tag != null)
                {
                    setting.Tag = Tag.ToString();
                }
            });
            setting.SyncSymbol = SyncSymbol ? "1" : "0";
            return setting.Serializable();
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            var symbolInfo = parameter as SymbolInfoBase;
            if (symbolInfo != null)
            {
                ApplySymbol(symbolInfo);
            }
        }

        /// <summary>
        /// While the service is not ready, a second call overwrites the first pending setting, so
        /// only the last one is applied.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            if (string.IsNullOrEmpty(setting))
            {
                return;
            }
            if (SymbolInfoService.IsSymbolInfoServiceReady)
            {
                ApplySettingString(setting);
            }
            else
            {
                settings = setting;
            }
        }

        private void ApplySettingString(string setting)
        {
            // The new instance exists only to call Deserializable, and its result replaces it.
            var layout = new LayoutSave();
            layout = layout.Deserializable<LayoutSave>(setting);
            if (layout == null)
            {
                return;
            }
            // The widget view model and the title change only when the chart view model accepts
            // the layout; the symbol is resolved either way.
            if( viewModel.ChartViewModel.SetLayoutSave(layout))
            {
                viewModel.SetLayoutSave(layout);
                ApplyTitle(layout.Tag);
            }
            var symbolInfo = SymbolInfoService.GetSymbolInfo(layout.Symbol);
            // When the symbol is unknown, the method returns before the sync flag is read, so
            // SyncSymbol keeps its previous value.
            if(symbolInfo==null)
            {
                return;
            }

            if (layout.SyncSymbol == "1")
            {
                SyncSymbol = true;
            }
            else
            {
                SyncSymbol = false;
            }
            // This calls the base method, not this class's override, so this method neither calls
            // ApplyMainSymbol nor adds the Volume indicator.
            base.ApplySymbol(symbolInfo);
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            var arg = obj as EventPlatformArgs;
            if (arg != null)
            {
                // Only messages whose Guid matches this widget's channel are handled.
                if (arg.Guid == channel && arg.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
                {
                    AddNewTabEventPlatformArgs args = obj as AddNewTabEventPlatformArgs;
                    var newArg = args;
                    // When a new tab is requested and the chart already has a symbol, every symbol
                    // opens in a new tab. Otherwise the first symbol replaces the current one.
                    if (newArg != null && newArg.IsAddNewTab && !string.IsNullOrEmpty(viewModel.ChartViewModel.Symbol))
                    {
                        var symbolInfo = arg.Args as SymbolInfoBase;
                        if (symbolInfo != null)
                        {
                            mdiWindow.AddTab(symbolInfo, symbolInfo.Name, true);
                        }
                        else
                        {
                            var infos = arg.Args as List<SymbolInfoBase>;
                            if (infos != null)
                            {
                                // For example, with three symbols, three tabs open and only the
                                // first is activated.
                                for (int i = 0; i < infos.Count; i++)
                                {
                                    mdiWindow.AddTab(infos[i], infos[i].Name, i == 0);
                                }
                            }
                        }
                    }
                    else
                    {
                        var symbolInfo = arg.Args as SymbolInfoBase;
                        if (symbolInfo != null)
                        {
                            ApplySymbol(symbolInfo);
                        }
                        else
                        {
                            var infos = arg.Args as List<SymbolInfoBase>;
                            if (infos != null)
                            {
                                // For example, with three symbols, the first replaces the chart's
                                // symbol and the other two open as inactive tabs, because i == 0
                                // is false in that branch.
                                for (int i = 0; i < infos.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        ApplySymbol(infos[i]);
                                    }
                                    else
                                    {
                                        mdiWindow.AddTab(infos[i], infos[i].Name, i == 0);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (arg.Guid == channel && arg.EventPlatformChannel == EventPlatformChannelEnum.EVENTPLATFORM_SYNC_SYMBOL)
                {
                    var setSyncSymbol = arg as SetSyncSymbolEventPlatformArgs;
                    if (setSyncSymbol != null)
                    {
                        SyncSymbol = setSyncSymbol.IsSync;
                        if (changeSymbolPlatform != null)
                        { 
                            // Unsubscribing first keeps the handler from being attached twice when
                            // sync is set to true repeatedly.
                            changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                            if (SyncSymbol)
                            {
                                changeSymbolPlatform.Subscribe(OnChangeSymbol);
                            }

                        }
                    }

                }
            }
        }

        private void OnChangeSymbol(object obj)
        {
            // Exceptions from applying a broadcast symbol are swallowed here, so they do not reach
            // the event platform's publisher.
            try
            {
                var args = obj as EventPlatformArgs;
                if (args != null)
                {
                    var info = args.Args as SymbolInfoBase;
                    if (info != null)
                    {
                        ApplySymbol(info);
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        private void Widget_Loaded(object sender, RoutedEventArgs e)
        {
            // Load runs on every Loaded event and Unload on every Unloaded event, because WPF can
            // raise these events again when the element re-enters the visual tree; the sync
            // message is sent only the first time.
            viewModel.ChartViewModel.Load();
            if (isFirstLoad)
            {
                isFirstLoad = false;
                SendSetSyncSymbolMessageToSymbolSearch();
            }
      }

        private void RefreshDataButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ChartViewModel.ReloadData();

        }

        private void Widget_Unloaded(object sender, RoutedEventArgs e)
        {
            viewModel.ChartViewModel.Unload();
        }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            base.SetOpenParameter(openWidgetEventPlatformArgs);
            // The channel must be set before the sync message is built; that message is queued, so
            // it runs after this method returns.
            channel = openWidgetEventPlatformArgs.Guid;
            SyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;
            if (SyncSymbol && changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Subscribe(OnChangeSymbol);
            }

            SendSetSyncSymbolMessageToSymbolSearch();
        }

        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            // ContextIdle defers the work until the dispatcher is idle, and the lambda reads
            // SyncSymbol and channel when it runs, not when it is queued.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                var arg = new SetSyncSymbolEventPlatformArgs(this, channel)
                {
                    IsSync = SyncSymbol
                };
                // The same message goes to the event platform and to the window, each only when it
                // is present.
                if (eventPlatform != null)
                {
                    eventPlatform.Publish(arg);
                }
                if (mdiWindow != null)
                {
                    mdiWindow.SendMessage(arg);
                }
            }));
        }
    }
}
