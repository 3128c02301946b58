/*
 * Code-behind for the candlestick chart widget, which routes symbol changes into
 * CandlestickChartViewModel, taken from the DataContext that InitializeComponent builds. A symbol
 * can arrive from saved settings (SetSettingString), open parameters, new-tab parameters,
 * event-platform messages, or the change-symbol platform. Each of these paths ends in Initialize,
 * which updates the view on the UI thread and then calls InitializeFromTheOutside on the view
 * model. When symbol sync is on, OnChangeSymbol is subscribed to the change-symbol platform, and
 * the current sync state is published through SendSetSyncSymbolMessageToSymbolSearch. Mouse
 * handlers feed the hover index, and both Dispose and main-window closing dispose the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CandlestickChart.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.TradeChart;
using SciChart.Charting.Numerics.CoordinateCalculators;
using Puzzle.Interfaces.Infrastructure;
using System.Threading;

namespace CandlestickChart.Views
{
    public partial class CandlestickChartView : SimpleSymbolWidget
    {
        private bool _IsFirstLoad = true;
        /// <summary>
        /// These fields read CandlestickChartModule's static properties during construction, so the
        /// module must already be initialized. _ChangeSymbolPlatform carries symbol changes from
        /// other widgets and is null-checked before each use.
        /// </summary>
        private ISymbolInfoService _SymbolInfoService = CandlestickChartModule.SymbolInfoService;
        private IEventPlatform _ChangeSymbolPlatform = CandlestickChartModule.EventPlatformFactory.
            FetchEventPlatform(EventPlatformChannelEnum.TriggerChangeSymbolPlatform);
        private CandlestickChartViewModel _CandlestickChartViewModel;

        /// <summary>
        /// Set by Loaded and cleared by Unloaded. Initialize uses it to decide between ApplySymbol
        /// and only setting Tag, and SyncSaymbol messages are ignored while it is false.
        /// </summary>
        private bool _IsLoaded = false;
        /// <summary>
        /// Set on the UI thread when a reload starts and cleared by the reload task once it
        /// finishes, so clicks in between are ignored.
        /// </summary>
        private bool _IsReloading;

        public CandlestickChartView()
        {
            InitializeComponent();

            // The view model exists only after InitializeComponent builds the DataContext, so it
            // is fetched here. It is then given the XAML chart group element.
            _CandlestickChartViewModel = DataContext as CandlestickChartViewModel;
            _CandlestickChartViewModel.MainSciChartGroup = MainSciChartGroup;

            // The view model is disposed when the workspace disposes this widget (Dispose), or
            // when the main window closes while the widget is still open.
            System.Windows.Application.Current.MainWindow.Closing += MainWindow_Closing;
        }

        /// <summary>
        /// Saves SubscribedSymbol, the sync flag as "True" or "False", and Tag (stored under both
        /// "WidgetTag" and "Tag") as a JSON dictionary. SetSettingString reads back the
        /// SubscribedSymbol, SyncSymbol and WidgetTag keys.
        /// </summary>
        public override string GetSettingString()
        {
            WriteLog($"GetSettingString(): Started");
            Dictionary<string, string> dicForSetting = new Dictionary<string, string>();
            dicForSetting.Add("SubscribedSymbol", _CandlestickChartViewModel.SubscribedSymbol);
            dicForSetting.Add("SyncSymbol", _CandlestickChartViewModel.IsSyncSymbol.ToString());
            // Tag is a dependency property of the control, so it is read on the UI thread through
            // a synchronous Invoke.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                dicForSetting.Add("WidgetTag", Tag.ToString());
                dicForSetting.Add("Tag", Tag.ToString());
            });

            return Puzzle.Predefine.Utilities.Utility.SerializableToJson(dicForSetting);
        }

        /// <summary>
        /// Runs on a background task, so the caller returns at once while the task waits for the
        /// symbol service. A null or empty setting is ignored, and any exception inside the task,
        /// including a missing key, is logged as fatal.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    if (string.IsNullOrEmpty(setting))
                    {
                        return;
                    }
                    WriteLog("SetSettingString() Input Setting: " + setting);

                    // Spins with no timeout until the symbol service reports ready, because
                    // GetSymbolInfo below depends on it.
                    System.Threading.SpinWait.SpinUntil(() =>
                    {
                        return _SymbolInfoService.IsSymbolInfoServiceReady;
                    });
                    WriteLog("SetSettingString() SymbolInfoServiceReady Okay");
                    Dictionary<string, string> objSettingDictionary = Puzzle.
                        Predefine.Utilities.Utility.DeserializableFromJson<Dictionary<string, string>>(setting);
                    if (objSettingDictionary != null)
                    {
                        // The dictionary indexers throw KeyNotFoundException when a key is absent,
                        // which the catch below logs. Convert.ToBoolean accepts the "True"/"False"
                        // text that GetSettingString writes.
                        System.Windows.DataObject objSetting = new System.Windows.DataObject();
                        string strSubscribedSymbol = objSettingDictionary["SubscribedSymbol"];
                        bool bIsSyncSymbol = Convert.ToBoolean(objSettingDictionary["SyncSymbol"]);
                        objSetting.SetData("SubscribedSymbol", strSubscribedSymbol);
                        objSetting.SetData("WidgetTag", objSettingDictionary["WidgetTag"]);
                        objSetting.SetData("SyncSymbol", bIsSyncSymbol);
                        var objQuoteSearchItem = base.SymbolInfoService.GetSymbolInfo(objSettingDictionary["SubscribedSymbol"]);
                        // ApplySymbol runs before the view model is restored, and both run
                        // synchronously on the UI thread.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            ApplySymbol(objQuoteSearchItem);
                            _CandlestickChartViewModel.InitializeFromTheSetting(objSetting);
                        });
                        // The restored sync state is announced first. OnChangeSymbol is subscribed
                        // only if the saved flag is true.
                        if (null != _ChangeSymbolPlatform)
                        {
                            SendSetSyncSymbolMessageToSymbolSearch();
                            if (bIsSyncSymbol)
                                _ChangeSymbolPlatform.Subscribe(OnChangeSymbol);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"SetSettingString(): Exception: {ex}", true);
                }
            });
        }
        /// <summary>
        /// Handles only messages addressed to this widget's channel. The AddNewTab channel opens
        /// symbols, and SyncSaymbol toggles following symbol changes from other widgets.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            // channel identifies this widget, so messages addressed to other widgets are dropped.
            if (obj is EventPlatformArgs e &&
                e.Guid == channel)
            {
                switch (e.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.AddNewTab:  
                        if (e is AddNewTabEventPlatformArgs contextMenuSelectEventPlatformArgs)
                        {
                            switch (contextMenuSelectEventPlatformArgs.AddType)
                            {
                                // AddType 0: a single symbol either opens as a tab or replaces the
                                // current symbol, skipping Initialize when it matches the one
                                // already subscribed. For a list of three with IsAddNewTab false,
                                // the first symbol replaces the current one and the other two open
                                // as tabs.
                                case 0:
                                    if (e.Args is SymbolInfoBase)
                                    {
                                        var symbolInfo = e.Args as SymbolInfoBase;
                                        if (contextMenuSelectEventPlatformArgs.IsAddNewTab == true)
                                        {
                                            mdiWindow.AddTab(symbolInfo, symbolInfo.Name, true);
                                        }
                                        else
                                        {
                                            if (string.IsNullOrEmpty(_CandlestickChartViewModel.SubscribedSymbol))
                                            {
                                                Initialize(symbolInfo);
                                            }
                                            else if (symbolInfo.Symbol != _CandlestickChartViewModel.SubscribedSymbol)
                                            {
                                                Initialize(symbolInfo);
                                            }
                                        }
                                    }
                                    else if (e.Args is List<SymbolInfoBase> symbolInfoss)
                                    {
                                        if (contextMenuSelectEventPlatformArgs.IsAddNewTab == true)
                                        {
                                            for (int i = 0; i < symbolInfoss.Count; i++)
                                            {
                                                mdiWindow.AddTab(symbolInfoss[i], symbolInfoss[i].Name, true);
                                            }
                                        }
                                        else
                                        {
                                            Initialize(symbolInfoss[0]);
                                            for (int i = 1; i < symbolInfoss.Count; i++)
                                            {
                                                mdiWindow.AddTab(symbolInfoss[i], symbolInfoss[i].Name, true);
                                            }
                                        }
                                    }
                                    break;

                                // AddType 1: if the widget has no symbol yet, the first symbol
                                // loads here through a queued BeginInvoke, and the rest open as
                                // separate MDI children. For a list of three on an empty widget,
                                // one loads here and two children open. If a symbol is already
                                // shown, all three open as children.
                                case 1:
                                    if (e.Args is SymbolInfoBase symbolLookupData)
                                    {
                                        if (string.IsNullOrEmpty(_CandlestickChartViewModel.SubscribedSymbol))
                                        {
                                            // Queued to the dispatcher rather than run inline. A
                                            // failure is logged as info, not fatal.
                                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    Initialize(symbolLookupData);
                                                }
                                                catch (Exception ex)
                                                {
                                                    WriteLog($"OnEventPlatformMessage(): Exception: {ex}");
                                                }
                                            }));
                                        }
                                        else
                                        {
                                            mdiWindow.AddMdiChild(symbolLookupData);
                                        }
                                    }
                                    else if (e.Args is List<SymbolInfoBase> symbolInfos)
                                    {
                                        for (int i = 0; i < symbolInfos.Count; i++)
                                        {
                                            if (i == 0 && string.IsNullOrEmpty(_CandlestickChartViewModel.SubscribedSymbol))
                                            {
                                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                                {
                                                    try
                                                    {
                                                        Initialize(symbolInfos[0]);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        WriteLog($"OnEventPlatformMessage(): Exception: {ex}");
                                                    }
                                                }));
                                            }
                                            else
                                            {
                                                mdiWindow.AddMdiChild(symbolInfos[i]);
                                            }
                                        }
                                    }

                                    break;
                            }
                        }
                        break;
                    // Unsubscribing before a possible re-subscribe keeps OnChangeSymbol registered
                    // at most once, even if "sync on" arrives repeatedly.
                    case EventPlatformChannelEnum.SyncSaymbol:
                        if (e is SetSyncSymbolEventPlatformArgs args && _IsLoaded)
                        {
                            bool bIsSync = args.IsSync;
                            _CandlestickChartViewModel.IsSyncSymbol = bIsSync;
                            if(null != _ChangeSymbolPlatform)
                            {
                                _ChangeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                                if (bIsSync)
                                    _ChangeSymbolPlatform.Subscribe(OnChangeSymbol);
                            }
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Callback for the change-symbol platform. Payloads that are not SymbolInfoBase are
        /// ignored. Initialize is queued with BeginInvoke, so the publisher does not wait for the
        /// chart to load.
        /// </summary>
        private 
            void OnChangeSymbol(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs e &&
                    e.Args is SymbolInfoBase symbolInfo)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                try
                                {
                                    Initialize(symbolInfo);
                                }
                                catch (Exception ex)
                                {
                                    WriteLog($"OnChangeSymbol:() {ex}", true);
                                }
                            }));
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnChangeSymbol:() {ex}", true);
            }
        }

        /// <summary>
        /// Only a SymbolInfoBase parameter is handled. Any other parameter leaves the new tab
        /// without a symbol.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is SymbolInfoBase symbolInfoBase)
            {
                Initialize(symbolInfoBase,false);
                
            }
        }
        /// <summary>
        /// The UI update runs through a synchronous Invoke, so it completes before the view model
        /// starts loading on the caller's thread. When the widget is not yet loaded, only Tag is
        /// set, and the Loaded handler applies the symbol later from SubscribedSymbol.
        /// </summary>
        private void Initialize(SymbolInfoBase symbolInfoBase, bool IsSyncSymbol = true)
        {
            var classSymbol = symbolInfoBase.Symbol;
            var tagName = symbolInfoBase.Name;

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (_IsLoaded)
                {
                    ApplySymbol(symbolInfoBase);
                }
                else
                {
                    this.Tag = tagName;
                }
            });

            _CandlestickChartViewModel.InitializeFromTheOutside(classSymbol);
        }

        /// <summary>
        /// Resolves the symbol info, turns sync on if requested, publishes the sync state, then
        /// loads the symbol.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            try
            {
                if (openWidgetEventPlatformArgs != null)
                {
                    string strSymbol = openWidgetEventPlatformArgs.Symbol;
                    WriteLog($"SetOpenParameter(): Symbol: [{strSymbol}]");
                    bool bIsSyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;
                    WriteLog($"SetOpenParameter(): SyncSymbol: [{bIsSyncSymbol}]");

                    var classTypeInfo = base.SymbolInfoService.GetSymbolInfo(strSymbol);
                    string scrten = classTypeInfo.Name;
                    WriteLog($"SetOpenParameter(): classTypeInfo: [{scrten}]");

                    // Sync is only ever switched on here. When SyncSymbol is false, the view model
                    // keeps whatever IsSyncSymbol value it already had.
                    if (bIsSyncSymbol && null != _ChangeSymbolPlatform)
                    {
                        _ChangeSymbolPlatform.Subscribe(OnChangeSymbol);
                        _CandlestickChartViewModel.IsSyncSymbol = bIsSyncSymbol;
                    }
                    SendSetSyncSymbolMessageToSymbolSearch();

                    WriteLog("SetOpenParameter(): Start to InitializeFromTheOutside");
                    Initialize(classTypeInfo);
                }
            }
            catch { }
        }

        /// <summary>
        /// Queued at ContextIdle, so the message reads the view model's SubscribedSymbol and
        /// IsSyncSymbol when it runs, not when this method is called. It is sent to the widget's
        /// event platform and to the MDI window's title content, and each target is skipped when
        /// null.
        /// </summary>
        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                WriteLog($"SendSetSyncSymbolMessageToSymbolSearch(): [symbol]: {_CandlestickChartViewModel.SubscribedSymbol} +  [SyncSymbol]: {_CandlestickChartViewModel.IsSyncSymbol}");
                var setSyncSymbolMessage = new SetSyncSymbolEventPlatformArgs(this, channel)
                {
                    IsSync = _CandlestickChartViewModel.IsSyncSymbol
                };

                if (null != eventPlatform)
                {
                    eventPlatform.Publish(setSyncSymbolMessage);
                }
                if (null != mdiWindow)
                {
                    this.mdiWindow.SendMessageToTitleContent(setSyncSymbolMessage);
                }
            }));
        }

        /// <summary>
        /// Also called directly from Dispose with a null CancelEventArgs. The event args are not
        /// used.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            _CandlestickChartViewModel.Dispose();
            WriteLog("Dispose(): Completed ");
        }

        /// <summary>
        /// The Closing handler is removed before disposing the view model, so closing the main
        /// window later does not dispose it a second time.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            System.Windows.Application.Current.MainWindow.Closing -= MainWindow_Closing;
            MainWindow_Closing(this, null);
        }

        /// <summary>
        /// Each message is prefixed with the view model's HASH, so logs from several open charts
        /// can be told apart.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            CandlestickChartModule.WriteLog("[" + _CandlestickChartViewModel.HASH + "][CandlestickChartView]" + strMsg, bIsException);
        }

        /// <summary>
        /// Runs only over a pane surface whose first X axis uses a DateTime category calculator.
        /// The mouse X, measured relative to GridLinesPanel, becomes a data index. The int cast
        /// truncates toward zero, so a value of 41.7 gives index 41.
        /// </summary>
        private void MainSciChartSurface_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is SciChartSurface surface
                && surface.DataContext is PaneViewModel
                && surface.XAxes != null
                && surface.XAxes.Count > 0
                && (surface.XAxes[0].GetCurrentCoordinateCalculator() as ICategoryCoordinateCalculator<DateTime>) != null)
            {
                var categoryCoordinateCalculator = surface.XAxes[0].GetCurrentCoordinateCalculator() as ICategoryCoordinateCalculator<DateTime>;
                var mousePoint = e.GetPosition(surface.GridLinesPanel as UIElement);

                var dataIndex = categoryCoordinateCalculator.GetDataValue(mousePoint.X);

                _CandlestickChartViewModel.CurrentHoverXIndex = (int)dataIndex;
            }

        }

        private void btnToTheRightMost_Click(object sender, RoutedEventArgs e)
        {
            _CandlestickChartViewModel.MoveToTheRightMost(true);
        }

        private void SimpleSymbolWidget_Loaded(object sender, RoutedEventArgs e)
        {
            _IsLoaded = true;
            SendSetSyncSymbolMessageToSymbolSearch();

            if (!string.IsNullOrEmpty(_CandlestickChartViewModel.SubscribedSymbol))
                ApplySymbol(base.SymbolInfoService.GetSymbolInfo(_CandlestickChartViewModel.SubscribedSymbol));
        }

        private void SimpleSymbolWidget_Unloaded(object sender, RoutedEventArgs e)
        {
            _IsLoaded = false;
        }

        /// <summary>
        /// int.MaxValue is the hover index that stands for "no bar under the mouse".
        /// </summary>
        private void MainSciChartSurface_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is SciChartSurface surface
                && surface.XAxes != null)
            {
                _CandlestickChartViewModel.CurrentHoverXIndex = int.MaxValue;
            }
        }

        /// <summary>
        /// The progress bar and flag are set before the task starts. The task clears the cache and
        /// reloads the current symbol, while ResetYAxes runs right away on the UI thread without
        /// waiting for it.
        /// </summary>
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            if (!_IsReloading)
            {
                _CandlestickChartViewModel.IsShowProgressBar = true;
                _IsReloading = true;
                WriteLog($"btnReload_Click() Start Reload Operation");

                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    _CandlestickChartViewModel.ClearDataCache();
                    _CandlestickChartViewModel.InitializeFromTheOutside(_CandlestickChartViewModel.SubscribedSymbol);
                    _IsReloading = false;
                });

                _CandlestickChartViewModel.ResetYAxes();
            }
            else
            {
                WriteLog($"btnReload_Click() Ignore the Reload Operation");
            }
        }

        /// <summary>
        /// Clicking the mask or the close button unchecks the info-card toggle, which hides the
        /// card.
        /// </summary>
        private void ChartMask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            btnInfoCardToggleButton.IsChecked = false;
        }

        private void btnInfoCardClose_Click(object sender, RoutedEventArgs e)
        {
            btnInfoCardToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Left Ctrl plus a click on tbTips toggles borderForGuid between Visible and Hidden.
        /// Hidden keeps the border's layout space.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBlock tbTips &&
                tbTips.Name == "tbTips" &&
                Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (borderForGuid.Visibility == Visibility.Visible)
                    borderForGuid.Visibility = Visibility.Hidden;
                else
                    borderForGuid.Visibility = Visibility.Visible;
            }
        }
    }
}
