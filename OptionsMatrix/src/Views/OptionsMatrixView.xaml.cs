/*
 * Code-behind for a WPF widget that shows an options matrix for one option class. It saves and
 * restores its state as a small JSON string, and it picks the class to display from saved
 * settings, new-tab messages or open-widget parameters, all of which end in ApplyClassTypeInfo.
 * Settings that arrive before the symbol info service is ready are held in a field and applied
 * when its ServiceReady event fires. Strike and month check-box drop-downs keep the ticked values
 * in lists on this view. Each change widens the ticked strikes by a neighbour count and passes
 * both lists back to the view model's own ApplyClassTypeInfo. The page list is static and shared
 * by every instance, and so are the hot months, brushes and global setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using I4Framework;
using static I4Framework.Define;


using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Domains;
using Puzzle.Interfaces.Infrastructure;
using OptionsMatrix.ViewModels;
using System.ComponentModel.Composition;
using System.Windows.Markup;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using OptionsMatrix.DataStruct;
using OptionsMatrix.Tool;
using System.Windows.Threading;

using System.Data;

using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using TCoreAPI;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OptionsMatrix.Views
{
    /// <summary>
    /// OptionsMatrixView.xaml 的交互逻辑
    /// </summary>
    public partial class OptionsMatrixView : Widget, IMasterOpenWidget
    {
        /// <summary>
        /// Taken from the DataContext set in XAML; the constructor gives it a back-reference
        /// through viewModel.view.
        /// </summary>
        private readonly OptionsMatrixViewModel viewModel;
        private IEventPlatformFactory EventPlatformFactory;
        /// <summary>
        /// Static, so every open matrix shares it; each ApplyClassTypeInfo call on any instance
        /// overwrites it with that class's HOT value.
        /// </summary>
        public static string month_hot = "";
        public static string month_hot2 = "";
        public static SolidColorBrush brush_white = Brushes.White;
        /// <summary>
        /// Resolved once, when the type initializes; the as-cast yields null if the resource is
        /// missing or is not a SolidColorBrush.
        /// </summary>
        public static SolidColorBrush brush_par = (I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush);
        public static SolidColorBrush brush_sell = (I4Framework.Func.GetResource("SellFG", null) as SolidColorBrush);
        public static SolidColorBrush brush_buy = (I4Framework.Func.GetResource("BuyFG", null) as SolidColorBrush);

        public static SolidColorBrush brush_up = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF666D"));
        public static SolidColorBrush brush_down = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#68AC4E"));
        /// <summary>
        /// Falls back to Navy when the resource is absent. The constructor copies it into the local
        /// resources when no ColumnBackground resource exists.
        /// </summary>
        private static Color DataGridTitleBGColor = (Color)I4Framework.Func.GetResource("DataGridTitleBGColor", Colors.Navy);

        /// <summary>
        /// Setting string held back by SetSettingString while the symbol service is not ready;
        /// SymbolInfoService_ServiceReady applies it and clears it.
        /// </summary>
        string settings = string.Empty;
        /// <summary>
        /// Static and reassigned by each new instance's constructor, so it holds the setting of the
        /// most recently created view.
        /// </summary>
        public static IGobalSetting gobalSetting;

        private readonly ISymbolInfoService symbolInfoService;
        private IEventPlatform m_objOpenOrderBoxEventPlatform;

        /// <summary>
        /// Source guid from the open-widget arguments; it names the channel stored in
        /// changeMonthPlatform, which feeds OnChangeMonth and is unsubscribed in Dispose.
        /// </summary>
        private string source_guid;
        private IEventPlatform changeMonthPlatform;

        #region " Strike filter "

        /// <summary>
        /// Strikes the user ticked, as the same strings found in viewModel.list_all_strike;
        /// list_strike_show1 is these strikes plus their neighbours, rebuilt by AddSingleStrike.
        /// </summary>
        public List<string> list_strike_checkBox = new List<string>();//选中
        public List<string> list_strike_show1 = new List<string>();//要显示

        #endregion
        #region " Month filter "

        public List<string> list_month_checkBox = new List<string>();

        /// <summary>
        /// Number of neighbouring strikes kept on each side of a ticked strike; ShowCount changes
        /// it, and a non-numeric count tag sets it to 999.
        /// </summary>
        private int m_count = 3;

        #endregion

        /// <summary>
        /// Page prefixes used as the start of keys in OptionsMatrixViewModel.dict_acc_sim_position.
        /// The constructor appends three entries each time a view is built, so the static list
        /// grows by three per instance.
        /// </summary>
        public static List<string> SimPositionPageList = new List<string>();

        public OptionsMatrixView(IEventPlatformFactory eventPlatformFactory,
            ISymbolInfoService symbolInfoService

            )
        {
            InitializeComponent();

            EventPlatformFactory = eventPlatformFactory;
            viewModel = DataContext as OptionsMatrixViewModel;
            viewModel.view = this;
            this.symbolInfoService = symbolInfoService;
            // Removed again in Dispose; the handler applies any setting string that arrived too
            // early.
            this.symbolInfoService.ServiceReady += SymbolInfoService_ServiceReady;

            SimPositionPageList.Add("Page1:");
            SimPositionPageList.Add("Page2:");
            SimPositionPageList.Add("Page3:");

            // The channel name embeds the view model's hash code, so a publisher must build the
            // same string to reach this view's OpenOrderBox.
            m_objOpenOrderBoxEventPlatform = OptionsMatrixModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("OptionsMatrixModule.OpenOrderBox-{0}", viewModel.GetHashCode()));

            m_objOpenOrderBoxEventPlatform.Subscribe(OpenOrderBox);

            gobalSetting = GobalSetting;

            


            // Only when no ColumnBackground resource resolves does the view override
            // DataGridTitleBGColor locally with the color read at type initialization.
            if (I4Framework.Func.GetResource("ColumnBackground", null) == null)
            {
                this.Resources["DataGridTitleBGColor"] = DataGridTitleBGColor;
            }
        }

        /// <summary>
        /// Handles the filter-account channel. Anything that is not EventPlatformArgs carrying a
        /// List&lt;string&gt; is ignored; the list is copied with ToList before the view model
        /// refilters.
        /// </summary>
        private void FilterAccount(object obj)
        {
            EventPlatformArgs args = obj as EventPlatformArgs;
            if (args != null)
            {
                List<string> list_filter = args.Args as List<string>;
                if (list_filter != null)
                {
                    viewModel.list_filter_account = list_filter.ToList();
                    viewModel.DoFilterAccount();
                }
            }
        }

        /// <summary>
        /// Raised by the symbol service when it becomes ready. Clearing the field afterwards stops
        /// a later ready event from reapplying the same setting.
        /// </summary>
        private void SymbolInfoService_ServiceReady()
        {
            if (!string.IsNullOrEmpty(settings))
            {
                ApplySettingString(settings);
                settings = string.Empty;
            }
        }

        /// <summary>
        /// Serializes StartMonth, ClassTypeInfoCode and Tag into compact JSON. With no class
        /// selected, all three are empty strings, which makes SetSettingString show the search mask
        /// on restore. If anything throws, such as Tag.ToString() on a null Tag, the exception is
        /// swallowed and the local empty string is returned.
        /// </summary>
        public override string GetSettingString()
        {
            string settings = "";
            try
            {
                if (viewModel.ClassTypeInfo == null)
                {
                    settings = (new JObject
                    {
                        { "StartMonth", "" },
                        { "ClassTypeInfoCode", "" },
                        { "Tag", "" }
                    }).ToString(Formatting.None);
                }
                else
                {
                    settings = (new JObject
                    {
                        { "StartMonth", viewModel.CurrentStartMonth },
                        { "ClassTypeInfoCode", viewModel.ClassTypeInfo.Code },
                        { "Tag", Tag.ToString() }
                    }).ToString(Formatting.None);
                }
                
            }
            catch (Exception)
            {
            }
            return settings;
        }

        /// <summary>
        /// Only a ClassTypeInfo parameter is applied; any other parameter leaves the tab unchanged.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            ClassTypeInfo classTypeInfo = parameter as ClassTypeInfo;
            if (classTypeInfo != null)
            {
                ApplyClassTypeInfo(classTypeInfo);
            }
        }


        /// <summary>
        /// An empty string, or JSON without a ClassTypeInfoCode, shows the search mask instead of a
        /// matrix. Otherwise the setting is applied at once if the symbol service is ready, or
        /// stored for SymbolInfoService_ServiceReady. Parsing here is outside any try, unlike in
        /// ApplySettingString.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            if (!string.IsNullOrEmpty(setting))
            {
                JObject jsetting = JsonConvert.DeserializeObject(setting) as JObject;

                string code = "";
                if (jsetting["ClassTypeInfoCode"] != null)
                {
                    code = jsetting["ClassTypeInfoCode"].ToString();
                }

                if (string.IsNullOrEmpty(code))
                {
                    mdiWindow.ShowSearchMask();
                    return;
                }

                if (symbolInfoService.IsSymbolInfoServiceReady)
                {
                    ApplySettingString(setting);
                }
                else
                {
                    this.settings = setting;
                }

            }
            else
            {
                mdiWindow.ShowSearchMask();
            }
        }

        /// <summary>
        /// Needs both StartMonth and ClassTypeInfoCode to be non-empty; otherwise nothing happens.
        /// It scans the option class infos linearly, and the first class whose Code matches is
        /// applied with the saved start month. No match or any exception leaves the view as it was.
        /// </summary>
        private void ApplySettingString(string setting)
        {
            try
            {
                JObject jsetting = JsonConvert.DeserializeObject(setting) as JObject;

                string code = "";
                if (jsetting["ClassTypeInfoCode"] != null)
                {
                    code = jsetting["ClassTypeInfoCode"].ToString();
                }
                string startMonth = "";
                if (jsetting["StartMonth"] != null)
                {
                    startMonth = jsetting["StartMonth"].ToString();
                }

                if (!string.IsNullOrEmpty(startMonth) && !string.IsNullOrEmpty(code))
                {
                    List<ClassTypeInfo> classTypeInfoList = symbolInfoService.GetClassInfos(SymbolType.Option).ToList();
                    foreach (ClassTypeInfo classTypeInfo in classTypeInfoList)
                    {
                        if (classTypeInfo.Code == code)
                        {
                            ApplyClassTypeInfo(classTypeInfo, startMonth);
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
        /// Detaches every subscription made in the constructor and in SetOpenParameter.
        /// changeMonthPlatform is checked because it exists only when SetOpenParameter received a
        /// source guid.
        /// </summary>
        public override void Dispose()
        {
            symbolInfoService.ServiceReady -= SymbolInfoService_ServiceReady;
            base.Dispose();

            viewModel.Dispose();

            m_objOpenOrderBoxEventPlatform.Unsubscribe(OpenOrderBox);

            if (changeMonthPlatform != null)
            {
                changeMonthPlatform.Unsubscribe(OnChangeMonth);
            }
        }

        /// <summary>
        /// Acts only on messages whose Guid equals this widget's channel id. For AddNewTab with no
        /// class shown yet, or when the message is not flagged as add-new-tab, the first class goes
        /// into this view and the rest open as tabs; otherwise every class opens as a tab. Example:
        /// three classes and an empty view give this view the first class and tabs for the second
        /// and third, with true passed only for the second.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            EventPlatformArgs args = obj as EventPlatformArgs;
            if (args != null)
            {
                if (args.Guid == GetChannelId())
                {
                    // Stays false unless the message is an AddNewTabEventPlatformArgs.
                    bool IsAT = false;
                    AddNewTabEventPlatformArgs at_obj = args as AddNewTabEventPlatformArgs;
                    if (at_obj != null)
                    {
                        IsAT = at_obj.IsAddNewTab;
                    }

                    switch (args.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.AddNewTab:
                            IList<ClassTypeInfo> classTypeInfoList_t;
                            classTypeInfoList_t = args.Args as IList<ClassTypeInfo>;
                            if (classTypeInfoList_t != null && classTypeInfoList_t.Count > 0)
                            {
                                if (viewModel.ClassTypeInfo == null || !IsAT)
                                {
                                    ApplyClassTypeInfo(classTypeInfoList_t[0]);
                                    for (int i = 1; i < classTypeInfoList_t.Count; i++)
                                    {
                                        MdiWindow.AddTab(classTypeInfoList_t[i], classTypeInfoList_t[i].Name, i == 1);
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < classTypeInfoList_t.Count; i++)
                                    {
                                        MdiWindow.AddTab(classTypeInfoList_t[i], classTypeInfoList_t[i].Name, i == 0);
                                    }
                                }
                            }
                            break;
                        case EventPlatformChannelEnum.EventPlatformChannel_FilterAccount:
                            FilterAccount(obj);
                            break;

                    }
                }
            }

        }
        /// <summary>
        /// A null class is ignored. An empty startMonth is passed through to the view model's
        /// DefaultStartMonth unchanged. The shared hot months and the title follow the class.
        /// </summary>
        private void ApplyClassTypeInfo(ClassTypeInfo classTypeInfo, string startMonth = "")
        {
            if (classTypeInfo == null)
            {
                return;
            }
            viewModel.DefaultStartMonth = startMonth;
            viewModel.ClassTypeInfo = classTypeInfo;

            month_hot = classTypeInfo.HOT;
            month_hot2 = classTypeInfo.HOT2;

            ChangeTitle(classTypeInfo.Name);

            string exchangeCode = classTypeInfo.ExchangeInfo.Code;

            // Only the SSE and SZSE exchange codes switch the call and put captions to the
            // alternate localized strings. Other exchanges leave the captions as they are.
            bool IsOP = true;
            switch (exchangeCode)
            {
                case "SSE":
                case "SZSE":
                    IsOP = true;
                    break;
                default:
                    IsOP = false;
                    break;
            }
            if (IsOP)
            {
                // Dispatcher.Invoke runs the caption update synchronously on the UI thread, so
                // callers from other threads can set the text blocks.
                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                    text_call.Text = OptionsMatrixModule.LanguageSupport.GetString("OptionsMatrix.Call2");
                    text_put.Text = OptionsMatrixModule.LanguageSupport.GetString("OptionsMatrix.Put2");
                });
            }
        }


        /// <summary>
        /// Receives a symbol string on this view's OpenOrderBox channel. The parsed type code maps
        /// S, F and O to stock, future and option; any other code keeps SymbolType.None. It opens
        /// the order box widget of the configured type, then publishes the symbol's info on the
        /// SymbolChange channel with an empty Guid.
        /// </summary>
        private void OpenOrderBox(object obj)
        {
            string symbol = obj as string;

            TCoreSymbolInfo info = GlobalFunction.ParseTCoreSymbol(symbol);

            SymbolType stype = SymbolType.None;
            SymbolInfoBase sbase = symbolInfoService.GetSymbolInfo(symbol);

            EventPlatformArgs event_args = new EventPlatformArgs(this, default(System.Guid));
            event_args.Args = sbase;

            switch (info.Type)
            {
                case "S":
                    stype = SymbolType.SecuritiesStock;
                    break;
                case "F":
                    stype = SymbolType.Future;
                    break;
                case "O":
                    stype = SymbolType.Option;
                    break;
            }

            SendOpenWidget(symbol, GobalSetting.OrderBoxType, "0", "1", "", "", "", stype, true);

            this.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.SymbolChange).Publish(event_args);
        }


        /// <summary>
        /// Acts only on OpenWidgetByClassTypeEventPlatformArgs. A non-empty source guid subscribes
        /// OnChangeMonth to that channel. The start month is the Tag text when a Tag is given, and
        /// the class's HOT month otherwise; a null class is not applied.
        /// </summary>
        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            if (openWidgetEventPlatformArgs is OpenWidgetByClassTypeEventPlatformArgs)
            {
                var openWidgetByClassTypeEventPlatformArgs = openWidgetEventPlatformArgs as OpenWidgetByClassTypeEventPlatformArgs;

                source_guid = openWidgetEventPlatformArgs.SourceGuid;
                if (!string.IsNullOrEmpty(source_guid))
                {
                    changeMonthPlatform = EventPlatformFactory.FetchEventPlatform(source_guid);
                    if (changeMonthPlatform != null)
                    {
                        changeMonthPlatform.Subscribe(OnChangeMonth);
                    }
                }
                if (openWidgetByClassTypeEventPlatformArgs.Tag == null)
                {
                    if (openWidgetEventPlatformArgs.ClassTypeInfo != null)
                    {
                        ApplyClassTypeInfo(openWidgetEventPlatformArgs.ClassTypeInfo, openWidgetEventPlatformArgs.ClassTypeInfo.HOT);
                    }
                }
                else
                {
                    if(openWidgetEventPlatformArgs.ClassTypeInfo!=null)
                        ApplyClassTypeInfo(openWidgetEventPlatformArgs.ClassTypeInfo, openWidgetByClassTypeEventPlatformArgs.Tag.ToString());
                }

            }
        }

        /// <summary>
        /// Forwards a month string to the view model; any payload that is not a string is ignored.
        /// </summary>
        private void OnChangeMonth(object obj)
        {
            EventPlatformArgs args = obj as EventPlatformArgs;
            if (args != null)
            {
                string args_conent = args.Args as string;
                if (args_conent != null)
                {
                    viewModel.ChangeMonth(args_conent);
                }
            }
        }
        /// <summary>
        /// Deferred to ContextIdle, so it runs after pending layout and rendering work. Only the
        /// item at index 1 of the call items is scrolled to the top, and fewer than two items or a
        /// missing view or scroll viewer ends quietly.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                if (this.itemsControl_call.Items.Count < 2) return;
                MatrixGridViewModel viewmodel = this.itemsControl_call.Items[1] as MatrixGridViewModel;

                if (viewmodel == null) return;
                if (viewmodel.view == null) return;
                if (viewmodel.view.scrollViewer == null) return;

                viewmodel.view.scrollViewer.ScrollToTop();
            }));
        }

        /// <summary>
        /// Locks the shared static table while it is read and edited. For keys starting with the
        /// current page prefix, nonzero quantities are reset to 0 through the order service, but
        /// only when the rest of the key is a symbol or underlying of this matrix. For example,
        /// with page "Page2:" the key "Page2:X" becomes symbol "X".
        /// </summary>
        private void menuItem_clearSimQty_Click(object sender, RoutedEventArgs e)
        {
            lock (OptionsMatrixViewModel.dict_acc_sim_position)
            {
                string page = SimPositionPageList[this.viewModel.SimPositionPageIndex];
                List<string> list_cleared = new List<string>();
                foreach (string psk in OptionsMatrixViewModel.dict_acc_sim_position.Keys)
                {
                    if (psk.StartsWith(page))
                    {
                        Position pc = OptionsMatrixViewModel.dict_acc_sim_position[psk];
                        if (pc.Quantity != 0)
                        {
                            string sym = psk.Replace(page, "");
                            if (this.viewModel.list_all_symbol.Contains(sym)
                            || this.viewModel.list_all_underlying.Contains(sym))
                            {
                                OptionsMatrixModule.OrderService.SetSimPosition(psk, 0, null);
                                OptionsMatrixModule.Logger.Debug(this, "[menuItem_clearSimQty_Click] SetSimPosition symbol=" + psk + " qty=0");
                                list_cleared.Add(psk);
                            }
                        }
                    }
                }
                // Only the entries that were reset in the order service are removed from the table.
                foreach (string psk in list_cleared)
                {
                    OptionsMatrixViewModel.dict_acc_sim_position.Remove(psk);
                }
            }
        }

        private void btn_function_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // A left click on the function button opens its context menu; the menu holds the
            // handlers further below.
            button.ContextMenu.IsOpen = true;
        }

        #region " Strike filter method "
        /// <summary>
        /// The selected item's Tag must parse as an integer. Otherwise 999 is used, which
        /// AddSingleStrike clamps to the ends of the strike list, so every strike is shown.
        /// </summary>
        private void comboBox_count_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int new_count = 0;
            bool bo = int.TryParse((this.comboBox_count.SelectedItem as ComboBoxItem).Tag.ToString(), out new_count);
            if(bo)
            {
                ShowCount(new_count);
            }
            else
            {
                ShowCount(999);
            }
        }

        /// <summary>
        /// When the list holds more than two items, it centers the item at index 1, the first
        /// strike check box, since index 0 is the hidden caption.
        /// </summary>
        private void comboBox_strike_DropDownOpened(object sender, EventArgs e)
        {
            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (this.comboBox_strike.Items.Count > 2)
                {
                    this.comboBox_strike.ScrollToCenterOfView(this.comboBox_strike.Items[1]);
                }
            }));
        }

        /// <summary>
        /// Builds the strike drop-down once: only when the combo box is empty and the view model
        /// has strikes. A hidden, selected first item serves as the caption. Each strike becomes a
        /// check box whose content is the strike parsed as decimal, and its tick is restored from
        /// list_strike_checkBox. Any exception is logged and stops the loop, leaving the items
        /// added so far.
        /// </summary>
        public void AddStrikeCheckItem()
        {
            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    if (this.comboBox_strike.Items.Count == 0 && this.viewModel.list_all_strike.Count > 0)
                    {
                        OptionsMatrixModule.Logger.Debug(this, "[AddStrikeCheckItem] 1 Count=" + this.viewModel.list_all_strike.Count);
                        // Detaching before attaching leaves each handler attached exactly once,
                        // provided it was attached at most once before.
                        this.comboBox_count.SelectionChanged -= this.comboBox_count_SelectionChanged;
                        this.comboBox_strike.DropDownOpened -= this.comboBox_strike_DropDownOpened;

                        ComboBoxItem cbo_strike = new ComboBoxItem();
                        cbo_strike.Visibility = System.Windows.Visibility.Hidden;
                        cbo_strike.FontSize = 13;
                        cbo_strike.Content = I4Framework.Func.GetResource("OptionSheets.Strike", "行权价");
                        cbo_strike.IsSelected = true;

                        this.comboBox_strike.Items.Add(cbo_strike);

                        this.comboBox_count.SelectionChanged += this.comboBox_count_SelectionChanged;
                        this.comboBox_strike.DropDownOpened += this.comboBox_strike_DropDownOpened;
                        foreach (var strike in this.viewModel.list_all_strike.ToList())
                        {
                            ComboBoxItem cbo_strike_item = new ComboBoxItem();

                            CheckBox box = new CheckBox();
                            box.Content = decimal.Parse(strike);
                            box.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            box.FontSize = 13;
                            box.Tag = strike;

                            cbo_strike_item.Content = box;

                            box.Click += this.CheckBox_Click;

                            this.comboBox_strike.Items.Add(cbo_strike_item);

                            if (this.list_strike_checkBox.Contains(strike))
                            {
                                box.IsChecked = true;
                            }
                        }
                        // The strike filter panel is enabled only after its items exist.
                        this.stackPanel_strike.IsEnabled = true;
                    }
                    else
                    {
                        OptionsMatrixModule.Logger.Debug(this, "[AddStrikeCheckItem] 2");
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
                
            }));
        }
        

        /// <summary>
        /// Keeps the ticked strikes free of duplicates. It then rebuilds the widened strike list
        /// and reapplies both filters through the view model.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;

            var strike = cb.Tag.ToString();

            if (cb.IsChecked == true)
            {
                if (!this.list_strike_checkBox.Contains(strike))
                    this.list_strike_checkBox.Add(strike);
            }
            else
            {
                this.list_strike_checkBox.Remove(strike);
            }

            AddSingleStrike();

            viewModel.ApplyClassTypeInfo(viewModel.ClassTypeInfo, list_month_checkBox, list_strike_show1);
        }


        /// <summary>
        /// Rebuilds list_strike_show1 from scratch. Example: strikes 100,105,110,115,120 with
        /// m_count 1 and 110 ticked give index 2, range 1..3, and so 105,110,115. Ranges are
        /// clamped to the list bounds, and overlapping ranges add each strike once. A ticked strike
        /// missing from the list gives index -1, so the range runs from 0 to m_count-1.
        /// </summary>
        private void AddSingleStrike()
        {
            list_strike_show1.Clear();
            foreach (var item in list_strike_checkBox)
            {
                var index = viewModel.list_all_strike.IndexOf(item);
                var index2 = index - this.m_count;
                var index3 = index + this.m_count;
                index2 = Math.Max(index2, 0);
                index3 = Math.Min(index3, viewModel.list_all_strike.Count-1);
                for (int j = index2; j <= index3; j++)
                {
                    string tmp_strike = viewModel.list_all_strike[j];
                    if (!list_strike_show1.Contains(tmp_strike))
                    {
                        list_strike_show1.Add(tmp_strike);
                    }
                }
            }
            // The sort compares the strikes as strings.
            list_strike_show1.Sort();
        }

        /// <summary>
        /// Stores the new neighbour count and rebuilds the shown strikes. The view model is
        /// refiltered only when some strike is shown, so with nothing ticked the count is just kept
        /// for later.
        /// </summary>
        public void ShowCount(int count)
        {
            if (this.m_count != count)
            {
                this.m_count = count;
            }
            AddSingleStrike();
            
            if (list_strike_show1.Count > 0)
            { 
                this.viewModel.ApplyClassTypeInfo(viewModel.ClassTypeInfo, list_month_checkBox, list_strike_show1);
            }
        }

        private void comboBox_strike_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Forcing index 0 keeps the hidden caption item as the displayed selection after a
            // check box is clicked.
            this.comboBox_strike.SelectedIndex = 0;
        }
        #endregion
        #region " Month filter "

        /// <summary>
        /// Same one-time build as the strike list, for months: only when the combo box is empty and
        /// months are given. Each check box shows the month string, and its tick is restored from
        /// list_month_checkBox. The strike panel is enabled here too, and exceptions are swallowed
        /// without logging.
        /// </summary>
        public void AddMonthCheckItem(List<string> list_month)
        {
            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    if (this.comboBox_month.Items.Count == 0 && list_month.Count > 0)
                    {
                        OptionsMatrixModule.Logger.Debug(this, "[AddMonthCheckItem] 1 Count=" + list_month.Count);

                        ComboBoxItem cbo_strike = new ComboBoxItem();
                        cbo_strike.Visibility = System.Windows.Visibility.Hidden;
                        cbo_strike.FontSize = 13;
                        cbo_strike.Content = I4Framework.Func.GetResource("OptionSheets.Month", "月份");
                        cbo_strike.IsSelected = true;

                        this.comboBox_month.Items.Add(cbo_strike);

                        foreach (var strike in list_month.ToList())
                        {
                            ComboBoxItem cbo_strike_item = new ComboBoxItem();

                            CheckBox box = new CheckBox();
                            box.Content = strike;
                            box.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            box.FontSize = 13;
                            box.Tag = strike;

                            cbo_strike_item.Content = box;

                            box.Click += this.CheckBox_Click1;

                            this.comboBox_month.Items.Add(cbo_strike_item);

                            if (this.list_month_checkBox.Contains(strike))
                            {
                                box.IsChecked = true;
                            }
                        }
                        this.stackPanel_strike.IsEnabled = true;
                    }
                }
                catch
                {
                }
            }));
        }
        

        /// <summary>
        /// Updates the ticked months without duplicates and keeps them sorted. It then rebuilds the
        /// strikes and reapplies both filters, the same as a strike click.
        /// </summary>
        private void CheckBox_Click1(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;

            string month = cb.Tag.ToString();

            if (cb.IsChecked == true)
            {
                if (!this.list_month_checkBox.Contains(month))
                    this.list_month_checkBox.Add(month);
            }
            else
            {
                this.list_month_checkBox.Remove(month);
            }

            this.list_month_checkBox.Sort();

            AddSingleStrike();
            viewModel.ApplyClassTypeInfo(viewModel.ClassTypeInfo, list_month_checkBox, list_strike_show1);
        }

        private void comboBox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the hidden "month" caption displayed, as the strike combo box does.
            this.comboBox_month.SelectedIndex = 0;
        }
        #endregion

    }
}
