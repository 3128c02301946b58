/*
 * Lets the user find and pick a trading symbol, then publishes the choice to the event platform
 * and to the hosting MDI window before asking the host to close its mask. On construction, and
 * again when a SetMdiWindow message arrives, the widget subscribes to framework message groups
 * whose names end with the window's hash code. OnFrameworkMessageEx stores what those messages
 * carry: the current symbol, picker options and the history switch. The small picker button packs
 * these values into a JSON parameter for the picker widget. The extend button opens either a
 * history list read from an INI file or a popup of related contracts, which a background thread
 * builds by queuing items to the dispatcher, and mouse-leave timers close that popup after a short
 * delay unless the pointer comes back.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolSearch.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

namespace SymbolSearch.Views
{
    /// <summary>
    /// SymbolSearchControl.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolSearchControl : Widget, IMdiChildAppendContent
    {
        public static SolidColorBrush pin_color0 = new BrushConverter().ConvertFromString("#D1D1D1") as SolidColorBrush;
        public static SolidColorBrush pin_color1 = new BrushConverter().ConvertFromString("#D23636") as SolidColorBrush;
        public static SolidColorBrush border_color0 = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
        public static SolidColorBrush border_color1 = new BrushConverter().ConvertFromString("#902525") as SolidColorBrush;
        /// <summary>
        /// Injected service used only to resolve the symbol that arrives with ChangeSymbol
        /// messages; the list-building code looks symbols up through the view model's own
        /// symbolInfoService.
        /// </summary>
        private readonly ISymbolInfoService symbolInfoService;
        /// <summary>
        /// Read once when the instance is created; any non-empty value makes Close return early, so
        /// the host mask stays open after a selection.
        /// </summary>
        public string AutoLoadWiget = I4Framework.Func.GetAppCommonProperty("AutoLoadWiget", "").ToString();
        /// <summary>
        /// Close asks the MDI window to close its mask only while this is true.
        /// </summary>
        public bool IsAppendContent { get; set; }
        /// <summary>
        /// Taken from the DataContext set in XAML; the constructor dereferences it immediately, so
        /// the XAML must supply a SymbolSearchControlViewModel.
        /// </summary>
        private SymbolSearchControlViewModel viewModel;
        /// <summary>
        /// Last integer received on the SymbolPickerEnableSynU_ group; starts at 0 and is written
        /// into every picker JSON parameter.
        /// </summary>
        private int SymbolPickerEnableSynU;
        /// <summary>
        /// DisableExchange and SelectMode stay null until their message groups deliver a value, and
        /// while null they are left out of the picker JSON.
        /// </summary>
        private string DisableExchange;
        private string SelectMode;
        /// <summary>
        /// Set to true only by a ShowHistorySymbol message; while true, btn_extend opens the
        /// history popup instead of the contract popup.
        /// </summary>
        private bool bShowHistorySymbol = false;
        #region 小型商品選擇暫存系統商品
        /// <summary>
        /// Button that raised the last picker click; it is disabled during the click and re-enabled
        /// by _timer_Tick one second later.
        /// </summary>
        private Button PART_SmallSearchButton;
        /// <summary>
        /// One-shot dispatcher timer that re-enables PART_SmallSearchButton; each click stops and
        /// replaces any pending instance.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Forwarded into both the AddNewTab args and the picker args, so the receiver knows
        /// whether to open a new tab.
        /// </summary>
        public bool IsAddNewTab { get; set; }
        #endregion
        #region 大型商品選擇暫存系統商品
        /// <summary>
        /// m_month and m_cp keep the last non-empty month and call/put filter passed to
        /// GetSymbolList, so a call/put click keeps the month and a month click keeps the call/put
        /// filter.
        /// </summary>
        private string m_month = "";
        private string m_cp = "";
        private readonly object otherSubscribeLockObject = new object();
        /// <summary>
        /// Serialises the worker threads started by GetSymbolList; their dispatcher work is queued
        /// at the same Normal priority and runs in queue order, so one rebuild's clear-and-fill
        /// sequence is not interleaved with another's.
        /// </summary>
        private readonly object symbolListLockObject = new object();
        /// <summary>
        /// Tracks whether the symbol text box holds keyboard focus, updated by the focus handlers
        /// below.
        /// </summary>
        public bool isFocus = false;
        /// <summary>
        /// Single-shot thread-pool timer that closes the extend popup 500 ms after the mouse
        /// leaves; entering the button or the popup disposes it first.
        /// </summary>
        System.Threading.Timer timer_leave = null;
        /// <summary>
        /// Symbol last received through a ChangeSymbol message, with HOT/HOT2 already resolved; it
        /// takes precedence over the view model selection when the picker is opened.
        /// </summary>
        private SymbolInfoBase m_symbolInfo;
        #endregion
        /// <summary>
        /// Links the view model back to this view, anchors the extend popup beneath the input
        /// panel, queues the message registrations and supplies a fallback resource string.
        /// </summary>
        public SymbolSearchControl(ISymbolInfoService symbolInfoService)
        {
            InitializeComponent();
            this.symbolInfoService = symbolInfoService;
            viewModel = this.DataContext as SymbolSearchControlViewModel;
            viewModel.view = this;

            PART_ExtendPopup.PlacementTarget = PART_InputPanel;

            PART_ExtendPopup.Placement = PlacementMode.Bottom;
            // The registration is queued, so it runs after the constructor and reads mdiWindow at
            // that time; if mdiWindow is still null, nothing is registered here and the
            // SetMdiWindowEventPlatformArgs branch of OnEventPlatformMessage performs the same
            // registrations.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if (mdiWindow != null)
                {
                    // Appending the window's hash code scopes each group to one host window: a
                    // window whose hash is 12345 yields "ChangeSymbol_12345", the same string
                    // OnFrameworkMessageEx rebuilds to recognise the message.
                    string final = "ChangeSymbol_" + mdiWindow.GetHashCode().ToString();
                    //必須先反註冊才能Register，否則App重啟後， Register 不成功
                    I4Framework.Func.UnRegisterMessage(this, final);
                    I4Framework.Func.RegisterMessage(this, final);
                    I4Framework.Func.SystemLogger(LogStatus.MessageTrace, this, "[SymbolSearchControl] register " + final);

                    final = "SymbolPickerEnableSynU_" + mdiWindow.GetHashCode().ToString();
                    I4Framework.Func.UnRegisterMessage(this, final);
                    I4Framework.Func.RegisterMessage(this, final);
                    I4Framework.Func.SystemLogger(LogStatus.MessageTrace, this, "[SymbolSearchControl] register " + final);

                    final = "DisableExchange_" + mdiWindow.GetHashCode().ToString();
                    I4Framework.Func.UnRegisterMessage(this, final);
                    I4Framework.Func.RegisterMessage(this, final);
                    I4Framework.Func.SystemLogger(LogStatus.MessageTrace, this, "[SymbolSearchControl] register " + final);

                    // This group has no hash suffix, so one ShowHistorySymbol message reaches
                    // every registered instance, whatever window hosts it.
                    final = "ShowHistorySymbol";
                    I4Framework.Func.UnRegisterMessage(this, final);
                    I4Framework.Func.RegisterMessage(this, final);
                    I4Framework.Func.SystemLogger(LogStatus.MessageTrace, this, "[SymbolSearchControl] register " + final);

                    final = "SelectMode_" + mdiWindow.GetHashCode().ToString();
                    I4Framework.Func.UnRegisterMessage(this, final);
                    I4Framework.Func.RegisterMessage(this, final);
                    I4Framework.Func.SystemLogger(LogStatus.MessageTrace, this, "[SymbolSearchControl] register " + final);
                }

            }));

            string AppExtendedResources = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

            // The local fallback text is set only when the application-level lookup returns an
            // empty string, so text supplied by the application takes precedence.
            if (string.IsNullOrEmpty(I4Framework.Func.GetResource("Symbolsearch.ClearAll", "").ToString()))
            {
                this.Resources["Symbolsearch.ClearAll"] = "...全部清除";
            }
        }

        /// <summary>
        /// Removes every framework message registration held by this instance when the finalizer
        /// runs.
        /// </summary>
        ~SymbolSearchControl()
        {
            I4Framework.Func.UnRegisterAllMessage(this);
        }

        /// <summary>
        /// INI file that stores the history list as one comma-separated value under section
        /// SymbolSearch, key HistorySymbol; the path is built once from the application root.
        /// </summary>
        public static string user_setting_file = I4Framework.Prop.AppRootPath + "UserSetting.ini";

        #region 事件平台訊息
        /// <summary>
        /// 事件平台訊息
        /// </summary>
        /// <param name="obj"></param>
        protected override void OnEventPlatformMessage(object obj)
        {
            // The first two message kinds take effect only when the args Guid equals this widget's
            // channel, so widgets on other channels ignore them; the SetMdiWindow kind has no
            // channel check.
            if (obj is SymbolApplyEventPlatformArgs symbolApplyEventPlatformArgs)
            {
                if (((EventPlatformArgs)symbolApplyEventPlatformArgs).Guid.Equals(this.channel))
                {
                    // A message carrying a null symbol leaves the current selection unchanged.
                    if (symbolApplyEventPlatformArgs.SymbolInfo != null)
                    {
                        this.viewModel.SelectedSymbolInfo = symbolApplyEventPlatformArgs.SymbolInfo;

                    }
                }
            }
            else if (obj is SetSyncSymbolEventPlatformArgs setSyncSymbolEventPlatformArgs)
            {
                if (((EventPlatformArgs)setSyncSymbolEventPlatformArgs).Guid.Equals(this.channel))
                {
                    // The lock button becomes visible and mirrors the sync flag inverted: IsSync
                    // true gives IsLock false. SetSyncSymbol applies the same inversion in the
                    // other direction, so the state round-trips consistently.
                    this.viewModel.LockBtnVisibility = true;
                    this.viewModel.IsLock = !setSyncSymbolEventPlatformArgs.IsSync;
                }
            }
            else if (obj is SetMdiWindowEventPlatformArgs response)
            {
                // The window is replaced only when one is supplied, but the queued re-registration
                // runs in every case and skips itself when mdiWindow is null.
                if (response.MdiWindow != null)
                {
                    this.SetMdiWindow(response.MdiWindow);
                }
                // Registrations are redone here because the window, and so its hash-based group
                // names, may have just changed. SelectMode is re-registered on this path as well.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    if (mdiWindow != null)
                    {
                        string final = "ChangeSymbol_" + mdiWindow.GetHashCode().ToString();
                        I4Framework.Func.UnRegisterMessage(this, final);
                        I4Framework.Func.RegisterMessage(this, final);
                        I4Framework.Func.SystemLogger(LogStatus.MessageTrace, this, "[OnEventPlatformMessage] register " + final);

                        final = "SymbolPickerEnableSynU_" + mdiWindow.GetHashCode().ToString();
                        I4Framework.Func.UnRegisterMessage(this, final);
                        I4Framework.Func.RegisterMessage(this, final);
                        I4Framework.Func.SystemLogger(LogStatus.MessageTrace, this, "[OnEventPlatformMessage] register " + final);

                        final = "DisableExchange_" + mdiWindow.GetHashCode().ToString();
                        I4Framework.Func.UnRegisterMessage(this, final);
                        I4Framework.Func.RegisterMessage(this, final);
                        I4Framework.Func.SystemLogger(LogStatus.MessageTrace, this, "[SymbolSearchControl] register " + final);

                        final = "ShowHistorySymbol";
                        I4Framework.Func.UnRegisterMessage(this, final);
                        I4Framework.Func.RegisterMessage(this, final);
                        I4Framework.Func.SystemLogger(LogStatus.MessageTrace, this, "[SymbolSearchControl] register " + final);

                        final = "SelectMode_" + mdiWindow.GetHashCode().ToString();
                        I4Framework.Func.UnRegisterMessage(this, final);
                        I4Framework.Func.RegisterMessage(this, final);
                        I4Framework.Func.SystemLogger(LogStatus.MessageTrace, this, "[SymbolSearchControl] register " + final);
                    }
                }));
            }

            return;
        }
        #endregion


        #region 設定控制項焦點
        /// <summary>
        /// Focus is queued at ContextIdle so it runs after pending layout and input work, when the
        /// text box can take focus.
        /// </summary>
        public void SetFocus()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                this.PART_SymbolTextBox.Focus();
            }));
        }
        #endregion

        #region UI Event
        /// <summary>
        /// Up and Down move the view model's selection, Left and Right change its page, Return
        /// commits the highlighted entry and Escape clears the text; e.Handled is not set, so the
        /// text box still processes every key after this.
        /// </summary>
        private void PART_SymbolTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    this.viewModel.PreviousSymbolCommand.Execute();
                    break;
                case Key.Down:
                    this.viewModel.NextSymbolCommand.Execute();
                    break;
                case Key.Left:
                    this.viewModel.PreviousPageCommand.Execute();
                    break;
                case Key.Right:
                    this.viewModel.NextPageCommand.Execute();
                    break;
                case Key.Return:
                    // Return does nothing when no entry is highlighted or the highlighted item is
                    // not a SymbolInfoBase.
                    if (PART_SymbolList.SelectedItem is SymbolInfoBase symbolInfoBase)
                    {
                        SymbolInfoSelected(symbolInfoBase);
                    }
                    break;
                case Key.Escape:
                    this.PART_SymbolTextBox.Text = string.Empty;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region utils
        /// <summary>
        /// Maps the clicked container back to its data item; an item that is not a SymbolInfoBase
        /// reaches SymbolInfoSelected as null through the as cast.
        /// </summary>
        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var data = this.PART_SymbolList.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject);
            this.SymbolInfoSelected(data as SymbolInfoBase);
        }
        /// <summary>
        /// Shared commit path for Return, list clicks and both popup lists: it stores the
        /// selection, sends one AddNewTab message to the event platform and to the MDI window,
        /// skipping whichever of the two is null, then calls Close.
        /// </summary>
        private void SymbolInfoSelected(SymbolInfoBase symbolInfoBase)
        {
            viewModel.SelectedSymbolInfo = symbolInfoBase;
            AddNewTabEventPlatformArgs response = new AddNewTabEventPlatformArgs(this, this.channel)
            {
                Args = symbolInfoBase,
                IsAddNewTab = this.IsAddNewTab
            };
            // The channel must be set before publishing so subscribers on AddNewTab receive it.
            response.SetChannel(EventPlatformChannelEnum.AddNewTab);

            if (this.eventPlatform != null)
            {
                this.eventPlatform.Publish(response);
            }

            if (mdiWindow != null)
                mdiWindow.SendMessage(response);

            // Close runs after publishing, so the host receives the symbol before its mask is
            // closed.
            this.Close();
        }

        /// <summary>
        /// Broadcasts the current lock state as IsSync = !IsLock on this widget's channel;
        /// PART_PinButton_Click toggles IsLock first, so the published value reflects the new
        /// state.
        /// </summary>
        private void SetSyncSymbol()
        {
            var args = new SetSyncSymbolEventPlatformArgs(this, this.channel) { IsSync = !viewModel.IsLock };
            args.SetChannel(EventPlatformChannelEnum.SetSyncSymbol);

            if (this.eventPlatform != null)
            {
                this.eventPlatform.Publish(args);
            }
            if (mdiWindow != null)
                mdiWindow.SendMessage(args);
        }

        /// <summary>
        /// The mask is closed only when AutoLoadWiget is empty, a host window exists and
        /// IsAppendContent is true; in every other case the host is left as it is.
        /// </summary>
        private void Close()
        {
            if (this.AutoLoadWiget != null && this.AutoLoadWiget != "")
                return;
            if (this.mdiWindow == null)
                return;
            if (IsAppendContent)
            {
                this.mdiWindow.CloseMask();
            }
        }

        #endregion

        #region 小型商品選擇
        /// <summary>
        /// Disables the clicked button at once to block repeated clicks, publishes an
        /// OpenAddNewTabWidget request on the SymbolPicker channel, then arms a one-second timer
        /// that re-enables the button.
        /// </summary>
        private void PART_SymbolPickerButton_Click(object sender, RoutedEventArgs e)
        {
            PART_SmallSearchButton = sender as Button;
            PART_SmallSearchButton.IsEnabled = false;

            try
            {

                this.PART_ExtendPopup.IsOpen = false;
                // When hosted, the target is the host window's current content channel; without a
                // host it is this widget's own channel.
                var targetGuid = Guid.Empty;
                if (this.mdiWindow == null)
                {
                    targetGuid = this.channel;
                }
                else
                {
                    targetGuid = this.mdiWindow.GetCurrentContentChannel();
                }

                var eString = new OpenAddNewTabWidgetEventPlatformArgs(this, targetGuid);
                eString.SetChannel(EventPlatformChannelEnum.SymbolPicker);


                // A non-empty SYMSELECT classification result selects the strategy symbol search
                // menu item; a null or empty result selects the plain symbol picker.
                var symSelectClassifications = SymbolSearchModule.QuoteService.GetSymbolClassifications("SYMSELECT", "", "", "", "");
                if (string.IsNullOrEmpty(symSelectClassifications))
                {
                    eString.Args = MenuGroupItems.SelectSymbolPicker;
                }
                else
                {
                    eString.Args = MenuGroupItems.StrategySymbolSearch;
                }
                eString.IsAddNewTab = IsAddNewTab;
                eString.IsTopmost = true;
                eString.From = this.mdiWindow;

                // Keys are added only for values that are set; for example, with
                // SymbolPickerEnableSynU 1 and both strings null, the parameter is the compact
                // text {"SymbolPickerEnableSynU":1,"TargetGuid":"<guid>"}.
                JObject json = new JObject();
                if (DisableExchange != null)
                    json.Add("DisableExchange", DisableExchange);
                if (SelectMode != null)
                    json.Add("SelectMode", SelectMode);
                json.Add("SymbolPickerEnableSynU", SymbolPickerEnableSynU);
                json.Add("TargetGuid", targetGuid.ToString());

                eString.Param = json.ToString(Formatting.None);

                // The symbol from the last ChangeSymbol message takes precedence over the view
                // model selection; if both are null, no symbol is sent.
                if (m_symbolInfo != null)
                    eString.Symbol = m_symbolInfo.Symbol;
                else if (viewModel.SelectedSymbolInfo != null)
                    eString.Symbol = viewModel.SelectedSymbolInfo.Symbol;

                this.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.SymbolPicker).Publish(eString);
            }
            catch (Exception ex)
            {
            }

            // The catch above lets execution reach this point whether or not publishing succeeded,
            // so the button is re-enabled in both cases; a still-running timer is stopped and
            // replaced so only one tick is pending.
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += _timer_Tick;

            _timer.Start();
        }

        /// <summary>
        /// Runs one second after the click, re-enables the button and drops the timer so the next
        /// click creates a fresh one.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            this.PART_SmallSearchButton.IsEnabled = true;
            _timer.Stop();
            _timer = null;
        }

        #region 重設狀態 取消選取的SymbolInfoBase
        /// <summary>
        /// Clears the view model selection, so a later picker open sends only m_symbolInfo, if any.
        /// </summary>
        public void ResetState()
        {
            viewModel.SelectedSymbolInfo = null;
        }
        #endregion

        /// <summary>
        /// Selecting all text on mouse up means the next keystroke replaces the whole entry.
        /// </summary>
        private void PART_SymbolTextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }

        #endregion

        #region override
        /// <summary>
        /// An empty guid is ignored; otherwise the widget adopts the channel and publishes a
        /// GetSymbolState request on it through eventPlatform, which must be non-null at this
        /// point.
        /// </summary>
        public override void SetChannelId(Guid guid)
        {
            if (guid == Guid.Empty)
                return;
            base.SetChannelId(guid);
            var eString = new EventPlatformArgs(this, this.channel);
            eString.SetChannel(EventPlatformChannelEnum.GetSymbolState);
            this.eventPlatform.Publish(eString);
        }

        /// <summary>
        /// Returns an empty string, so the widget persists no settings of its own; SetSettingString
        /// below ignores its input to match.
        /// </summary>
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


        #endregion

        private void PART_SymbolTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void PART_SymbolTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Records focus for the isFocus field; the lost-focus handler below clears it.
        /// </summary>
        private void PART_SymbolTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            isFocus = true;
        }

        /// <summary>
        /// When focus leaves while the view model's list is closed, ShowPreviousSymbol is called on
        /// the view model.
        /// </summary>
        private void PART_SymbolTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            isFocus = false;

            if (!viewModel.IsOpen)
                viewModel.ShowPreviousSymbol();
        }

        /// <summary>
        /// Closes the extend popup, flips the lock state and publishes it through SetSyncSymbol.
        /// </summary>
        private void PART_PinButton_Click(object sender, RoutedEventArgs e)
        {
            PART_ExtendPopup.IsOpen = false;
            viewModel.IsLock = !viewModel.IsLock;
            SetSyncSymbol();
        }

        /// <summary>
        /// Has two modes: with history enabled it toggles the history popup; otherwise it opens the
        /// related-contract popup for the selected symbol.
        /// </summary>
        private void btn_extend_Click(object sender, RoutedEventArgs e)
        {
            if (bShowHistorySymbol)
            {
                try
                {
                    listBox2.Items.Clear();
                    // The stored value is split on commas, so "A,,B" gives "A", "" and "B"; empty
                    // entries are skipped below.
                    var lst = Util.ReadString("SymbolSearch", "HistorySymbol", "", user_setting_file).Split(',').ToList();
                    // The loop runs over a copy of lst, so stale entries can be removed from lst
                    // inside the loop.
                    foreach (string historySymbol in lst.ToList())
                    {
                        if (!string.IsNullOrEmpty(historySymbol))
                        {
                            SymbolInfoBase sib = SymbolSearchModule.SymbolInfoService.GetSymbolInfo(historySymbol);
                            // A symbol that no longer resolves, or resolves with an empty
                            // SymbolName, is pruned, and the file is rewritten right away, once
                            // per removed entry.
                            if (sib == null || string.IsNullOrEmpty(sib.SymbolName))
                            {
                                lst.Remove(historySymbol);
                                Util.WriteString("SymbolSearch", "HistorySymbol", string.Join(",", lst), user_setting_file);
                            }
                            else
                            {
                                SymbolItem si = new SymbolItem();
                                si.viewModel.Name = sib.Name;
                                si.viewModel.Symbol = sib.Symbol;
                                si.viewModel.SymbolName = sib.SymbolName;
                                si.viewModel.ShortName = sib.ShortName;
                                // History entries show a delete button; items in the contract
                                // popup do not.
                                si.btn_delete.Visibility = Visibility.Visible;
                                listBox2.Items.Add(si);
                            }
                        }
                    }
                    // Toggling lets a second click close the popup; when the code above throws,
                    // the catch skips this toggle.
                    PART_SymbolListPopup2.IsOpen = !PART_SymbolListPopup2.IsOpen;
                }
                catch (Exception ex)
                {
                }

                // Returns here so the history mode never reaches the contract popup logic.
                return;
            }

            // On paths that reach the final line, detaching here and reattaching there leaves
            // exactly one MouseLeave subscription.
            btn_extend.MouseLeave -= btn_extend_MouseLeave;
            if (viewModel.SelectedSymbolInfo != null)
            {
                // Symbols starting with TC.S or TC.F.U_ get no contract popup, and the popup state
                // is left unchanged.
                if (viewModel.SelectedSymbolInfo.Symbol.StartsWith("TC.S") || viewModel.SelectedSymbolInfo.Symbol.StartsWith("TC.F.U_"))
                    return;
                string cp = "";
                string month = "";
                // For TC.O symbols the call/put row is shown; a symbol containing ".C." preselects
                // the Call item, and any other symbol preselects Put.
                if (viewModel.SelectedSymbolInfo.Symbol.StartsWith("TC.O"))
                {
                    this.stackPanel_cp.Visibility = Visibility.Visible;
                    if (viewModel.SelectedSymbolInfo.Symbol.Contains(".C."))
                    {
                        cp = ".C.";
                        callItem.viewModel.IsSelected = true;
                        putItem.viewModel.IsSelected = false;
                    }
                    else
                    {
                        cp = ".P.";
                        callItem.viewModel.IsSelected = false;
                        putItem.viewModel.IsSelected = true;
                    }
                }
                else
                {
                    this.stackPanel_cp.Visibility = Visibility.Collapsed;
                }

                // The month is the fifth dot-separated segment, so "A.B.C.D.E" gives month "E"; a
                // symbol with fewer than five segments leaves month empty.
                string[] symbolParts = viewModel.SelectedSymbolInfo.Symbol.Split('.');
                if (symbolParts.Length > 4)
                    month = symbolParts[4];

                // A SetPRIADJ value is appended to the month unless the third segment is SSE or
                // SZSE; with "A.B.C.D.E" and a value "x", the month becomes "Ex". GetSymbolList
                // applies the same rule to each contract so the two strings can match.
                string _PRIADJ = Util.GetSingleInstrumentInfo("SetPRIADJ", viewModel.SelectedSymbolInfo.Symbol);
                if (!string.IsNullOrEmpty(_PRIADJ))
                {
                    string ExchangeCode = "";
                    if (symbolParts.Length > 2)
                        ExchangeCode = symbolParts[2];
                    if (ExchangeCode != "SSE" && ExchangeCode != "SZSE")
                        month += _PRIADJ;
                }

                this.stackPanel_month.Visibility = Visibility.Visible;
                // The month row remains visible only when a month was found.
                if (!string.IsNullOrEmpty(month))
                {
                    this.stackPanel_month.Visibility = Visibility.Visible;
                }
                else
                {
                    this.stackPanel_month.Visibility = Visibility.Collapsed;
                }
                // The list is rebuilt on a worker thread, so the popup may open before its items
                // arrive.
                GetSymbolList(month, cp);
                PART_ExtendPopup.IsOpen = !PART_ExtendPopup.IsOpen;
            }
            else
            {
                // With no selection there is nothing to list, so the popup is only closed.
                PART_ExtendPopup.IsOpen = false;
            }

            btn_extend.MouseLeave += btn_extend_MouseLeave;
        }
        /// <summary>
        /// Rebuilds the month chips and contract list on a new thread; every control change is
        /// marshalled through Dispatcher.BeginInvoke because the worker cannot touch controls,
        /// while symbol lookups and filtering run on the worker.
        /// </summary>
        void GetSymbolList(string month, string cp)
        {
            new System.Threading.Thread(new ThreadStart(() =>
            {
                try
                {
                    lock (symbolListLockObject)
                    {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        // SelectionChanged is detached during the rebuild so that preselecting the
                        // current symbol below does not commit it; the last queued operation
                        // reattaches it.
                        listBox.SelectionChanged -= ListBox_SelectionChanged;
                        stackPanel_month.Children.Clear();
                        listBox.Items.Clear();
                    }));

                    // Empty arguments leave the remembered month and call/put filter unchanged.
                    if (!string.IsNullOrEmpty(month))
                        m_month = month;
                    if (!string.IsNullOrEmpty(cp))
                        m_cp = cp;
                    ClassTypeInfo info = null;
                    string real_symbol = viewModel.SelectedSymbolInfo.Symbol;
                    string[] symbolParts = viewModel.SelectedSymbolInfo.Symbol.Split('.');
                    // A HOT or HOT2 month segment is replaced by the concrete symbol from HotMonth
                    // or HotMonth2, and class information is then read from that symbol; a month
                    // argument of HOT or HOT2 is likewise replaced by the resolved symbol's fifth
                    // segment.
                    if (symbolParts.Length > 4)
                    {
                        string monthPart = symbolParts[4];
                        if (monthPart == "HOT")
                        {
                            real_symbol = Util.GetInstrumentInfo(viewModel.SelectedSymbolInfo.Symbol).HotMonth;
                            if (month == "HOT" || month == "HOT2")
                                month = real_symbol.Split('.')[4];
                            var symbolInfo = viewModel.symbolInfoService.GetSymbolInfo(real_symbol);
                            info = viewModel.symbolInfoService.GetClassTypeInfo(symbolInfo.ExchangeInfo.Code, symbolInfo.ClassTypeInfo.Code, symbolInfo.SymbolType.ToString());
                        }
                        else if (monthPart == "HOT2")
                        {
                            real_symbol = Util.GetInstrumentInfo(viewModel.SelectedSymbolInfo.Symbol).HotMonth2;
                            if (month == "HOT" || month == "HOT2")
                                month = real_symbol.Split('.')[4];
                            var symbolInfo = viewModel.symbolInfoService.GetSymbolInfo(real_symbol);
                            info = viewModel.symbolInfoService.GetClassTypeInfo(symbolInfo.ExchangeInfo.Code, symbolInfo.ClassTypeInfo.Code, symbolInfo.SymbolType.ToString());
                        }
                        else
                        {
                            info = viewModel.symbolInfoService.GetClassTypeInfo(viewModel.SelectedSymbolInfo.ExchangeInfo.Code, viewModel.SelectedSymbolInfo.ClassTypeInfo.Code, viewModel.SelectedSymbolInfo.SymbolType.ToString());
                        }
                    }

                    // Without class information, including symbols with fewer than five segments,
                    // the method returns with the month row and list left cleared.
                    if (info == null)
                        return;
                    // TC.O symbols and the month "000000" get month chips from MonthList plus the
                    // contracts matching both the call/put filter and the month; other TC.F
                    // symbols use the branch below.
                    if (real_symbol.StartsWith("TC.O") || month == "000000")
                    {
                        foreach (string _month in info.MonthList)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                MonthItem mi = new MonthItem();
                                mi.Tag = _month;
                                mi.MouseLeftButtonDown += Item_MouseLeftButtonDown;
                                // The chip header drops the first two characters, so "ABCDEF" is
                                // shown as "CDEF", while Tag keeps the full month for the click
                                // handler.
                                mi.viewModel.Header = _month.Substring(2);
                                stackPanel_month.Children.Add(mi);
                                // Only the chip equal to the current month starts selected.
                                if (_month == month)
                                    mi.viewModel.IsSelected = true;
                            }));
                        }

                        foreach (var symbolInfo in info.SymbolInfoHashSet)
                        {
                            // An empty cp matches every contract, because Contains("") is true.
                            if (symbolInfo.Symbol.Contains(cp))
                            {
                                string[] sp = symbolInfo.Symbol.Split('.');
                                string _m = "";
                                if (sp.Length > 4)
                                    _m = sp[4];

                                string _PRIADJ = Util.GetSingleInstrumentInfo("SetPRIADJ", symbolInfo.Symbol);
                                if (!string.IsNullOrEmpty(_PRIADJ))
                                {
                                    string ExchangeCode = "";
                                    if (sp.Length > 2)
                                        ExchangeCode = sp[2];
                                    if (ExchangeCode != "SSE" && ExchangeCode != "SZSE")
                                        _m += _PRIADJ;
                                }

                                // _m is built with the same suffix rule as btn_extend_Click, so a
                                // month that carries a SetPRIADJ suffix still matches.
                                if (_m == month)
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        SymbolItem si = new SymbolItem();
                                        si.viewModel.Name = symbolInfo.Name;
                                        si.viewModel.Symbol = symbolInfo.Symbol;
                                        si.viewModel.SymbolName = symbolInfo.SymbolName;
                                        si.viewModel.ShortName = symbolInfo.ShortName;
                                        si.viewModel.TradeSymbol = symbolInfo.TradeSymbol;
                                        listBox.Items.Add(si);

                                        // The current contract is selected and scrolled into view;
                                        // with SelectionChanged detached, this does not commit it.
                                        if (symbolInfo.Symbol == real_symbol)
                                        {
                                            listBox.SelectedItem = si;
                                            listBox.ScrollIntoView(si);
                                        }
                                    }));
                                }
                            }
                        }
                    }
                    else if (real_symbol.StartsWith("TC.F"))
                    {
                        // For TC.F.TWF symbols every dictionary entry is listed in key order,
                        // keeping only futures with a month; for other TC.F symbols one contract
                        // per MonthList entry is built by swapping the month segment.
                        List<SymbolInfoBase> symbolInfoList = new List<SymbolInfoBase>();
                        if (real_symbol.StartsWith("TC.F.TWF"))
                        {
                            symbolInfoList = info.SymbolInfoDictionary.Values.ToList();
                            List<string> keys = new List<string>();
                            keys = info.SymbolInfoDictionary.Keys.ToList();
                            // Keys are sorted with the default string comparer, so the list order
                            // follows the dictionary keys, not insertion order.
                            keys.Sort();
                            foreach (string key in keys)
                            {
                                SymbolInfoBase symbolInfo = info.SymbolInfoDictionary[key];
                                if (symbolInfo == null)
                                    continue;

                                if (symbolInfo is FutureSymbolInfo && !string.IsNullOrEmpty((symbolInfo as FutureSymbolInfo).Month))
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        try
                                        {
                                            SymbolItem si = new SymbolItem();
                                            si.viewModel.Name = symbolInfo.Name;
                                            si.viewModel.Symbol = symbolInfo.Symbol;
                                            si.viewModel.SymbolName = symbolInfo.SymbolName;
                                            si.viewModel.ShortName = symbolInfo.ShortName;
                                            si.viewModel.TradeSymbol = symbolInfo.TradeSymbol;
                                            listBox.Items.Add(si);

                                            if (symbolInfo.Symbol == real_symbol)
                                            {
                                                listBox.SelectedItem = si;
                                                listBox.ScrollIntoView(si);
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }));
                                }
                            }
                        }
                        else
                        {
                            foreach (string _month in info.MonthList)
                            {
                                // Every occurrence of "." plus the current month is replaced, so
                                // "A.B.C.D.E" with month "F" becomes "A.B.C.D.F"; months whose
                                // symbol does not resolve are skipped.
                                string new_symbol = real_symbol.Replace("." + real_symbol.Split('.')[4], "." + _month);
                                SymbolInfoBase symbolInfo = viewModel.symbolInfoService.GetSymbolInfo(new_symbol);
                                if (symbolInfo != null)
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        try
                                        {
                                            SymbolItem si = new SymbolItem();
                                            si.viewModel.Name = symbolInfo.Name;
                                            si.viewModel.Symbol = symbolInfo.Symbol;
                                            si.viewModel.SymbolName = symbolInfo.SymbolName;
                                            si.viewModel.ShortName = symbolInfo.ShortName;
                                            si.viewModel.TradeSymbol = symbolInfo.TradeSymbol;
                                            listBox.Items.Add(si);

                                            if (symbolInfo.Symbol == real_symbol)
                                            {
                                                listBox.SelectedItem = si;
                                                listBox.ScrollIntoView(si);
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }));
                                }
                            }
                        }
                    }

                    // This operation is queued after all item operations at the same priority, so
                    // it runs after them: with nothing selected it scrolls to the top, then it
                    // reattaches SelectionChanged.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        //第一次沒選取商品時 讓捲軸定位最上方
                        if (listBox.SelectedItem == null && listBox.Items.Count > 0)
                        {
                            listBox.ScrollIntoView(listBox.Items[0]);
                        }
                        listBox.SelectionChanged += ListBox_SelectionChanged;
                    }));
                    }
                }
                catch (Exception ex)
                {

                }
            })).Start();

        }

        /// <summary>
        /// Resolves a fresh SymbolInfoBase from the item's symbol and commits it through
        /// SymbolInfoSelected; the popup is closed even when the item's symbol is empty.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBox.SelectedItem != null)
            {
                SymbolItem si = listBox.SelectedItem as SymbolItem;
                if (!string.IsNullOrEmpty(si.viewModel.Symbol))
                {
                    SymbolInfoBase symbolInfo = viewModel.symbolInfoService.GetSymbolInfo(si.viewModel.Symbol);
                    SymbolInfoSelected(symbolInfo);
                }
                PART_ExtendPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Any pending close is disposed first, so only the latest leave counts; a period of 0
        /// makes the timer fire once, 500 ms later.
        /// </summary>
        private void PART_ExtendPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
            timer_leave = new System.Threading.Timer(new TimerCallback(ClosePupop), null, 500, 0);
        }

        private void PART_ExtendPopup_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void PART_ExtendPopup_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Same delay as leaving the popup, so moving from the button into the popup within 500 ms
        /// lets PART_ExtendPopup_MouseEnter cancel the close.
        /// </summary>
        private void btn_extend_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
            timer_leave = new System.Threading.Timer(new TimerCallback(ClosePupop), null, 500, 0);
        }

        /// <summary>
        /// Runs on a thread-pool thread, so disposing the timer happens here but the popup itself
        /// is closed through the dispatcher.
        /// </summary>
        void ClosePupop(object obj)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                PART_ExtendPopup.IsOpen = false;
            }));
        }

        /// <summary>
        /// Acts only when the clicked item is not already selected, deselects its siblings and maps
        /// the Tag "Call" to ".C." and "Put" to ".P." (other tags pass through unchanged) before
        /// rebuilding with the remembered month.
        /// </summary>
        private void callputItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CallPutItem item = sender as CallPutItem;
            if (!item.viewModel.IsSelected)
            {
                item.viewModel.IsSelected = true;
                foreach (CallPutItem child in this.stackPanel_cp.Children)
                {
                    if (child != item)
                    {
                        child.viewModel.IsSelected = false;
                    }
                }

                string itemTag = item.Tag.ToString();
                if (itemTag == "Call")
                    itemTag = ".C.";
                else if (itemTag == "Put")
                    itemTag = ".P.";

                GetSymbolList(m_month, itemTag);
            }
        }

        /// <summary>
        /// Same single-selection behaviour as the call/put row; the rebuild uses the chip's full
        /// month from Tag and the remembered call/put filter.
        /// </summary>
        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MonthItem item = sender as MonthItem;
            if (!item.viewModel.IsSelected)
            {
                item.viewModel.IsSelected = true;
                foreach (MonthItem child in this.stackPanel_month.Children)
                {
                    if (child != item)
                    {
                        child.viewModel.IsSelected = false;
                    }
                }

                string itemTag = item.Tag.ToString();
                GetSymbolList(itemTag, m_cp);
            }

        }

        /// <summary>
        /// Entering the popup cancels a pending close started by leaving the button or the popup.
        /// </summary>
        private void PART_ExtendPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
        }

        /// <summary>
        /// Entering the button cancels a pending close, so moving back from the popup keeps it
        /// open.
        /// </summary>
        private void btn_extend_MouseEnter(object sender, MouseEventArgs e)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
        }

        /// <summary>
        /// Covers a ShowHistorySymbol message that arrived before loading, so the extend button is
        /// shown once the control is loaded.
        /// </summary>
        private void Widget_Loaded(object sender, RoutedEventArgs e)
        {
            if (bShowHistorySymbol)
                btn_extend.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Dispatches on the group name rebuilt from the current window's hash code; every branch,
        /// including the unsuffixed ShowHistorySymbol, is ignored while mdiWindow is null.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (mdiWindow != null)
            {
                if (Group.ToString() == "ChangeSymbol_" + mdiWindow.GetHashCode().ToString())
                {
                    if (MsgData is SymbolInfoBase symbolInfo)
                    {
                        // HOT/HOT2 symbols are resolved before the lookup, so m_symbolInfo holds a
                        // concrete contract.
                        string symbol = ConvertFromHOT(symbolInfo.Symbol);
                        SymbolInfoBase sib = symbolInfoService.GetSymbolInfo(symbol);
                        m_symbolInfo = sib;
                    }
                }
                else if (Group.ToString() == "SymbolPickerEnableSynU_" + mdiWindow.GetHashCode().ToString())
                {
                    int enableSynU;
                    // A payload that does not parse as an integer is ignored and the previous
                    // value is kept.
                    if (int.TryParse(MsgData.ToString(), out enableSynU))
                    {
                        this.SymbolPickerEnableSynU = enableSynU;
                    }
                }
                else if (Group.ToString() == "DisableExchange_" + mdiWindow.GetHashCode().ToString())
                {
                    if (MsgData != null)
                    {
                        this.DisableExchange = MsgData.ToString();
                    }
                }
                else if (Group.ToString() == "SelectMode_" + mdiWindow.GetHashCode().ToString())
                {
                    if (MsgData != null)
                    {
                        this.SelectMode = MsgData.ToString();
                    }
                }
                else if (Group.ToString() == "ShowHistorySymbol")
                {
                    // This is the only code that sets the flag, and nothing in this class clears
                    // it.
                    bShowHistorySymbol = true;
                    btn_extend.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Returns HotMonth for a fifth segment of HOT and HotMonth2 for HOT2; any other symbol,
        /// including one with fewer than five segments, is returned unchanged.
        /// </summary>
        string ConvertFromHOT(string strSymbol)
        {
            string outSymbol = strSymbol;
            string[] sa = strSymbol.Split('.');
            if (sa.Length > 4)
            {
                if (sa[4] == "HOT")
                {
                    outSymbol = Util.GetInstrumentInfo(strSymbol).HotMonth;
                }
                else if (sa[4] == "HOT2")
                {
                    outSymbol = Util.GetInstrumentInfo(strSymbol).HotMonth2;
                }
            }

            return outSymbol;
        }

        /// <summary>
        /// Commits the chosen history entry the same way as the contract list and closes the
        /// history popup; exceptions are swallowed.
        /// </summary>
        private void listBox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (listBox2.SelectedItem == null)
                    return;
                SymbolItem si = listBox2.SelectedItem as SymbolItem;
                if (!string.IsNullOrEmpty(si.viewModel.Symbol))
                {
                    SymbolInfoBase symbolInfo = viewModel.symbolInfoService.GetSymbolInfo(si.viewModel.Symbol);
                    SymbolInfoSelected(symbolInfo);
                }
                PART_SymbolListPopup2.IsOpen = false;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Empties both the on-screen history list and the stored INI value, then closes the
        /// history popup.
        /// </summary>
        private void btn_clearAll_Click(object sender, RoutedEventArgs e)
        {
            listBox2.Items.Clear();
            Util.WriteString("SymbolSearch", "HistorySymbol", "", user_setting_file);
            PART_SymbolListPopup2.IsOpen = false;
        }
    }
}
