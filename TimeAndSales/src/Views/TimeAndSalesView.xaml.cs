/*
 * Code-behind for a widget that lists time-and-sales trades for one symbol in a data grid, with
 * radio buttons that filter rows by quantity against the view model's HihgLightQty. The symbol can
 * arrive by several paths: open and new-tab parameters, saved layout strings, add-tab messages on
 * the widget's channel, and, while symbol sync is on, the change-symbol event channel. Each of
 * these paths ends in ApplySymbol, which hands the symbol to the view model. A ten-minute timer
 * started on Unloaded stops the view model's feed, and the next Loaded restarts it. Layout strings
 * that arrive before the symbol service is ready are held and applied once it signals ready.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Menu;
using TimeAndSales.DataStruct;
using TimeAndSales.ViewModels;

namespace TimeAndSales.Views
{
    public partial class TimeAndSalesView : SimpleSymbolWidget
    {
        /// <summary>
        /// Written as the layout Tag in place of a null Tag.
        /// </summary>
        private const string NoSymbolString = "Select Symbol";

        private TimeAndSalesViewModel viewModel;
        /// <summary>
        /// Rebuilt on every radio-button click; until RadioButton_Click first runs it is null, and
        /// UserControl_Loaded hands the grid that null.
        /// </summary>
        private ListCollectionView listCollectionView;

        private IEventPlatform changeSymbolPlatform;

        /// <summary>
        /// Whether this widget follows symbol changes broadcast on the change-symbol channel; set
        /// from open parameters, layout strings and sync messages, and sent out by
        /// SendSetSyncSymbolMessageToSymbolSearch.
        /// </summary>
        private bool SyncSymbol = false;

        /// <summary>
        /// Relies on InitializeComponent setting a TimeAndSalesViewModel as DataContext; the
        /// PropertyChanged and ServiceReady subscriptions made here are removed again in Dispose.
        /// </summary>
        public TimeAndSalesView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            viewModel = DataContext as TimeAndSalesViewModel;
            viewModel.Loaded += ViewModel_Loaded;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            SymbolInfoService.ServiceReady += SymbolInfoService_ServiceReady;
            this.Loaded += TimeAndSalesView_Loaded;

            changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.epcChangeSymbol);
        }

        /// <summary>
        /// Holds a layout string that arrived while the symbol service was not ready; empty means
        /// nothing is pending.
        /// </summary>
        private string settings = string.Empty;
        /// <summary>
        /// Applies the pending layout once, then clears it so a later ready signal does not apply
        /// it a second time.
        /// </summary>
        private void SymbolInfoService_ServiceReady()
        {
            if (!string.IsNullOrEmpty(settings))
            {
                ApplySettingString(settings);
                settings = string.Empty;
            }
        }

        private bool isFirstLoad=true;
        /// <summary>
        /// Only the first Loaded announces the sync state, so Loaded events that follow an Unloaded
        /// do not repeat it.
        /// </summary>
        private void TimeAndSalesView_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                SendSetSyncSymbolMessageToSymbolSearch();
            }
        }

        /// <summary>
        /// A new HihgLightQty reruns the current filter, because the grid only re-evaluates the
        /// filter when its view is rebuilt.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HihgLightQty")
            {
                DoFilter();
            }
        }

        /// <summary>
        /// Posted at ContextIdle priority, so it runs after pending higher-priority dispatcher
        /// work; SyncSymbol and channel are read when the delegate runs, not when it is queued. The
        /// same args go both to the event platform and to the MDI window.
        /// </summary>
        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
           
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
            {
                var e = new SetSyncSymbolEventPlatformArgs(this, channel) { IsSync = SyncSymbol };

                eventPlatform?.Publish(e);

                this.mdiWindow?.SendMessage(e);
            });
        }

        /// <summary>
        /// When the view model reports loaded, the grid is rebuilt over its current items with the
        /// selected filter.
        /// </summary>
        void ViewModel_Loaded(TimeAndSalesViewModel obj)
        {
            DoFilter();
        }

        /// <summary>
        /// Cancels a pending unload timer so a quick Unloaded/Loaded pair does not stop the feed,
        /// and calls Start only if the timer already stopped it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.PART_DataGrid.ItemsSource = this.listCollectionView;
            isUnload = false;
            if (unloadTimer != null)
            {
                unloadTimer.Change(Timeout.Infinite, Timeout.Infinite);
                unloadTimer.Dispose();
                unloadTimer = null;
            }

            if (bUnSubByUnloaded)
            {
                bUnSubByUnloaded = false;
                viewModel.Start();
            }
        }

        private System.Threading.Timer unloadTimer;
        public bool isUnload;
        /// <summary>
        /// 2000 * 60 * 5 = 600000 ms, so the feed stops ten minutes after the view is unloaded.
        /// </summary>
        private int waitTime = 2000 * 60 * 5;
        /// <summary>
        /// True once DoUnSub has stopped the view model; tells the next Loaded to call Start.
        /// </summary>
        private bool bUnSubByUnloaded;
        private bool isDispose;
        
        /// <summary>
        /// After Dispose no timer is started and any pending one is disposed. Otherwise each
        /// Unloaded creates or re-arms a one-shot timer: with a period of 0 it fires once.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            isUnload = true;
            if (isDispose)
            {
                if (unloadTimer != null)
                {
                    unloadTimer.Dispose();
                    unloadTimer = null;
                }

                return;
            }

            if (unloadTimer == null)
            {
                unloadTimer = new System.Threading.Timer(DoUnSub, true, waitTime, 0);
            }
            else
            {
                unloadTimer.Change(waitTime, 0);
            }
        }
        
        /// <summary>
        /// Runs as the timer callback on a thread-pool thread, not on the UI thread.
        /// </summary>
        private void DoUnSub(object state)
        {
            bUnSubByUnloaded = true;
            viewModel.Stop();
        }

        
        /// <summary>
        /// Only messages whose Guid matches this widget's channel are handled. For AddNewTab,
        /// AddType 0 with IsAddNewTab opens every symbol in a new tab, and AddType 0 without it
        /// puts the first symbol into this widget and the rest into new tabs. AddType 1 fills this
        /// widget only when it has no symbol yet and opens the other symbols as new MDI children.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            if (obj is EventPlatformArgs e)
            {
                if (e.Guid == channel && e.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
                {
                    if (e is AddNewTabEventPlatformArgs args)
                    {
                        int type = (int)args.AddType;
                        if (type == 0) //switch.New
                        {
                            if (args.IsAddNewTab)
                            {
                                if (e.Args is SymbolInfoBase symbolInfo)
                                {
                                    this.mdiWindow.AddTab(symbolInfo, symbolInfo.Name, true);
                                }
                                else if (e.Args is List<SymbolInfoBase> infos)
                                {
                                    for (int i = 0; i < infos.Count; i++)
                                    {
                                        // Passes true only for the first tab; a list of three
                                        // symbols passes true, false, false.
                                        this.mdiWindow.AddTab(infos[i], infos[i].Name, i == 0);
                                    }
                                }
                            }
                            else
                            {
                                if (e.Args is SymbolInfoBase symbolInfo)
                                {
                                    this.ApplySymbol(symbolInfo);
                                }
                                else if (e.Args is List<SymbolInfoBase> infos)
                                {
                                    for (int i = 0; i < infos.Count; i++)
                                    {
                                        if (i == 0)
                                        {
                                            this.ApplySymbol(infos[i]);
                                        }
                                        else
                                        {
                                            // Here i is never 0, so every extra tab is added with
                                            // false.
                                            this.mdiWindow.AddTab(infos[i], infos[i].Name, i == 0);
                                        }
                                    }
                                }
                            }
                        }
                        else if (type == 1) //New
                        {
                            if (e.Args is SymbolInfoBase symbolInfo)
                            {
                                if (string.IsNullOrEmpty(this.viewModel.Symbol))
                                {
                                    this.ApplySymbol(symbolInfo);
                                }
                                else
                                {
                                    this.mdiWindow.AddMdiChild(symbolInfo, "");
                                }
                            }
                            else if (e.Args is List<SymbolInfoBase> infos)
                            {
                                for (int i = 0; i < infos.Count; i++)
                                {
                                    // Only index 0 checks for an empty symbol; every later symbol
                                    // opens as a new MDI child.
                                    if (i == 0 && string.IsNullOrEmpty(this.viewModel.Symbol))
                                    {
                                        this.ApplySymbol(infos[0]);
                                    }
                                    else
                                    {
                                        this.mdiWindow.AddMdiChild(infos[i], "");
                                    }
                                }
                            }
                        }
                    }
                }
                else if (e.Guid == channel && e.EventPlatformChannel == EventPlatformChannelEnum.epcSetSyncSymbol)
                {
                    if (e is SetSyncSymbolEventPlatformArgs args)
                    {
                        SyncSymbol = args.IsSync;
                        // Unsubscribing first and subscribing again only when sync is on makes the
                        // subscription follow the latest IsSync value.
                        if (changeSymbolPlatform != null)
                        {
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

        /// <summary>
        /// Handler for the change-symbol channel; it ignores messages that carry no SymbolInfoBase
        /// and writes any exception to Trace instead of letting it reach the publisher.
        /// </summary>
        private void OnChangeSymbol(object obj)
        {
            try
            {
                var e = obj as EventPlatformArgs;

                if (e != null)
                {
                    var symbolInfo = e.Args as SymbolInfoBase;
                    if (symbolInfo != null)
                    {
                        ApplySymbol(symbolInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Passes the symbol to the base widget first, then to the view model, and hides the MDI
        /// window's search mask.
        /// </summary>
        protected override void ApplySymbol(SymbolInfoBase symbolInfoBase)
        {
            base.ApplySymbol(symbolInfoBase);
            this.viewModel.Symbol = symbolInfoBase.Symbol;

            if (symbolInfoBase != null && this.mdiWindow != null)
            {
                this.mdiWindow.HideSearchMask();
            }
        }

        /// <summary>
        /// Raising a Click routed event does not change which radio button is checked, so the
        /// button's Click handling sees the current checked state and reapplies the last chosen
        /// filter. Invoke blocks the calling thread until the UI thread has run it.
        /// </summary>
        private void DoFilter()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.PART_AllRadioButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this.PART_AllRadioButton));
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.PART_AllRadioButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this.PART_AllRadioButton));
                });
            }
        }

        /// <summary>
        /// Each click builds a fresh view over viewModel.ItemsSource, so no earlier filter carries
        /// over. With HihgLightQty 100, a trade of Qty 100 passes the &gt;= filter and fails the
        /// &lt; filter, and the All button leaves Filter unset. Items are assumed to be
        /// TimeSalesData.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            listCollectionView = new ListCollectionView(viewModel.ItemsSource);

            if (PART_AllRadioButton.IsChecked == true)
            {

            }
            else if (PART_GreaterOrEqualToRadioButton.IsChecked == true)
            {
                listCollectionView.Filter = item => (item as TimeSalesData).Qty >= viewModel.HihgLightQty;

            }
            else if (PART_LessThanRadioButton.IsChecked == true)
            {
                listCollectionView.Filter = item => (item as TimeSalesData).Qty < viewModel.HihgLightQty;
            }

            PART_DataGrid.ItemsSource = listCollectionView;
        }

        /// <summary>
        /// Tag is read through Dispatcher.Invoke so the call works off the UI thread; SyncSymbol is
        /// stored as "1" or "0" to match what ApplySettingString reads.
        /// </summary>
        public override string GetSettingString()
        {
            var layoutSetting = new LayoutSetting();
            layoutSetting.Data = viewModel.Symbol;
            this.Dispatcher.Invoke(() =>
            {
                layoutSetting.Tag = Tag == null ? NoSymbolString : Tag.ToString();
            });
            layoutSetting.SyncSymbol = SyncSymbol ? "1" : "0";
            return layoutSetting.Serializable();
        }

        /// <summary>
        /// An empty string shows the search mask at once. Otherwise the layout is applied now if
        /// the symbol service is ready, or kept in settings for SymbolInfoService_ServiceReady.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            if (string.IsNullOrEmpty(setting))
            {
                this.mdiWindow.ShowSearchMask();
            }
            else
            {
                if (this.SymbolInfoService.IsSymbolInfoServiceReady)
                    ApplySettingString(setting);
                else
                    settings = setting;
            }
        }

        /// <summary>
        /// Falls back to the search mask when the layout has no symbol or the service does not know
        /// it; any SyncSymbol value other than "1" means off.
        /// </summary>
        private void ApplySettingString(string setting)
        {
            var layoutSetting = new LayoutSetting();
            layoutSetting = layoutSetting.Deserializable<LayoutSetting>(setting);

            if (string.IsNullOrEmpty(layoutSetting.Data))
            {
                this.mdiWindow.ShowSearchMask();
            }
            else
            {
                var symbolInfoBase = this.SymbolInfoService.GetSymbolInfo(layoutSetting.Data);
                if (symbolInfoBase == null)
                {
                    this.mdiWindow.ShowSearchMask();
                }
                else
                {
                    if (layoutSetting.SyncSymbol == "1")
                    {
                        SyncSymbol = true;
                    }
                    else
                    {
                        SyncSymbol = false;
                    }
                    ApplySymbol(symbolInfoBase);
                }
            }
        }

        /// <summary>
        /// isDispose is set before anything else, so an Unloaded that follows disposal tears down
        /// the timer instead of arming it.
        /// </summary>
        public override void Dispose()
        {
            this.isDispose = true;
            base.Dispose();
            viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            SymbolInfoService.ServiceReady -= SymbolInfoService_ServiceReady;
            viewModel.Release();
            if (changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
            }
        }

        /// <summary>
        /// Parameters that are not a SymbolInfoBase are ignored.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            var symbolInfoBase = parameter as SymbolInfoBase;
            if (symbolInfoBase != null)
            {
                this.ApplySymbol(symbolInfoBase);
            }
        }

        /// <summary>
        /// Clears each selection straight away, so the grid keeps no selected row.
        /// </summary>
        private void PART_DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PART_DataGrid.SelectedIndex = -1;
        }

        /// <summary>
        /// The Guid becomes the channel that OnEventPlatformMessage and the sync message use;
        /// subscribing here when sync is on means symbol changes are followed from the start.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            base.SetOpenParameter(openWidgetEventPlatformArgs);
            channel = openWidgetEventPlatformArgs.Guid;
            SyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;
            if (SyncSymbol && changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Subscribe(OnChangeSymbol);
            }
            SendSetSyncSymbolMessageToSymbolSearch();
        }
    }
}
