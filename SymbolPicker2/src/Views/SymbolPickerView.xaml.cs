using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using SymbolPicker2.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;

namespace SymbolPicker2.Views
{
    /// <summary>
    /// SymbolPickerView.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolPickerView : UserControl, IChannelObject, IMdiChildAppendContent, IWidget, IMasterOpenWidget
    {
        /// <summary>
        /// Passed as the first argument of the classification queries; each deeper level fills the
        /// next argument with the chosen exchange, type, product and then a product entry or month,
        /// so the same call walks the whole tree. The name lookup in the product handler is the one
        /// query that does not pass it.
        /// </summary>
        private const string classify = "SYMSELECT";
        /// <summary>
        /// Read by other widgets through IWidget, the same way SetOpenParameter reads its sender's
        /// window to find the opener; it stays null until the host calls SetMdiWindow.
        /// </summary>
        public IMdiWindow MdiWindow
        {
            get { return mdiWindow; }
        }
        /// <summary>
        /// Set by SetMdiWindow. When present, MdiChildClose closes it or its mask, its title
        /// selects the startup parameter, and it receives the message when no event platform was
        /// fetched.
        /// </summary>
        protected IMdiWindow mdiWindow = null;
        /// <summary>
        /// Window of the widget that opened this picker, taken from the sender in SetOpenParameter.
        /// Its mask is closed with a false flag on every close, and it is the last fallback for
        /// messages, used only when both eventPlatform and mdiWindow are null.
        /// </summary>
        protected IMdiWindow ownerWidgetsMdiWindow = null;
        /// <summary>
        /// Fetched for the channel in SetChannelId. When it is non-null, FireSymbolSelectedEvent
        /// publishes only here and neither window gets the message.
        /// </summary>
        protected IEventPlatform eventPlatform = null;
        protected IEventPlatformFactory eventPlatformFactory = null;
        /// <summary>
        /// Guid.Empty until SetChannelId runs; its string form is the key used to fetch the event
        /// platform, and every outgoing message is created with it.
        /// </summary>
        protected Guid channel = Guid.Empty;
        /// <summary>
        /// Copied into every outgoing message. The Replace and Append radio buttons set 0 and 1;
        /// the open parameter can set any integer, and -1 also hides the radio buttons so the user
        /// cannot change it.
        /// </summary>
        private int AddType = 0;
        /// <summary>
        /// Default 0. Only the SymbolPickerEnableSynU value of the open parameter changes it, and
        /// it is read each time the exchange handler rebuilds the type list.
        /// </summary>
        private int ShowSynU = 0;
        /// <summary>
        /// Switches OK and the checkbox handler to the two-leg spread rules. The type handler sets
        /// it back to false on every type selection.
        /// </summary>
        private bool isSynU = false;
        /// <summary>
        /// Both services are taken from the module's static properties when the field initialisers
        /// run, so the module must have set them before any picker is created.
        /// </summary>
        private readonly IQuoteService QuoteService = SymbolPicker2Module.QuoteService;
        private readonly ISymbolInfoService SymbolInfoService = SymbolPicker2Module.SymbolInfoService;
        /// <summary>
        /// These three maps are static, so every picker in the process shares them, and they are
        /// keyed by parent region type name. Together with the settings file they hold the last
        /// exchange, type and product chosen for each region; the handlers read them before each
        /// query and write them when the user changes a level.
        /// </summary>
        private static Dictionary<string, string> dict_selected_exchange = new Dictionary<string, string>();
        private static Dictionary<string, string> dict_selected_type = new Dictionary<string, string>();
        private static Dictionary<string, string> dict_selected_product = new Dictionary<string, string>();
        /// <summary>
        /// Key into the three selection maps and suffix of the settings keys, as in Exchange_ plus
        /// this name. It stays empty when the window has no parent region type, so all such pickers
        /// share one saved selection.
        /// </summary>
        private string RegionTypeName = "";
        /// <summary>
        /// Static, so the path is computed by the first constructor and reused; empty means not yet
        /// computed.
        /// </summary>
        private static string UserSettingINI = "";
        /// <summary>
        /// Maps a window title to the script column of the widget menu file. Filled by the first
        /// constructor that finds the file and read in FireSymbolSelectedEvent, where a matching
        /// title adds the script to the message as StartUpParam.
        /// </summary>
        public static Dictionary<string, string> dict_StartUpParam = new Dictionary<string, string>();
        /// <summary>
        /// 1 by default, which lets any number of grid cells be checked; 0 from the open parameter
        /// makes the checkbox handler keep at most one checked and hides the add type choice.
        /// </summary>
        private int SelectMode = 1;
        /// <summary>
        /// Raw text from the open parameter; empty means the type list is not filtered. It is only
        /// ever tested with substring checks.
        /// </summary>
        private string SymbolTypeFilter = "";
        /// <summary>
        /// Substring list of exchange keys left out of the exchange box. With this default the
        /// product handler's OGS branch can only be reached after the open parameter replaces the
        /// string with one that does not contain that code.
        /// </summary>
        private string DisableExchange = "OGS";
        /// <summary>
        /// Prefix of the composed spread symbol that OK sends in spread mode.
        /// </summary>
        private string m_strSpreadSymbolTitle = "TC.SP.Algo.SpreadQuote";
        Dictionary<string, string> dict_show_hide_key = new Dictionary<string, string>();
        /// <summary>
        /// Taken from the DataContext that the XAML sets; the constructor uses it directly, so that
        /// DataContext must be a SymbolPickerViewModel. It holds the call, put and strike
        /// collections the grid is bound to.
        /// </summary>
        private SymbolPickerViewModel viewModel = null;
        /// <summary>
        /// Both lists are public and rebuilt by the grid worker for each product: months in the
        /// order the product query returns them, and the strike keys that become the grid's rows.
        /// </summary>
        public List<string> list_month = new List<string>();
        public List<string> list_strike = new List<string>();
        /// <summary>
        /// Maps each strike key, adjustment suffix included, to the text shown in the strike
        /// column; the shown code stores the key itself as its text. The UI callback looks up every
        /// entry of list_strike here.
        /// </summary>
        private Dictionary<string, string> dict_dispayStrike = new Dictionary<string, string>();
        private Dictionary<string, string> dict_symbol_call = new Dictionary<string, string>();
        private Dictionary<string, string> dict_symbol_put = new Dictionary<string, string>();
        /// <summary>
        /// Held for a whole grid load, including the synchronous Dispatcher.Invoke that draws it,
        /// so a second product change queues its worker until the first has drawn its grid, and
        /// only then are the shared lists cleared.
        /// </summary>
        private readonly object gridLoadLock = new object();
        /// <summary>
        /// Static and concurrent; caches display names found for option keys whose name
        /// Util.GetSymbolName does not give, shared by all pickers.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_iv_name = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// The DataContext must already be set by InitializeComponent, since the view model is
        /// linked back to this view and asked to set up its services here; the widget menu map and
        /// the settings path are filled only once per process.
        /// </summary>
        public SymbolPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            // The settings path is static and fixed to the entry assembly's folder, so all pickers
            // in the process share one file.
            if (String.IsNullOrEmpty(UserSettingINI))
            {
                // The settings file sits next to the entry assembly; the name is joined with a
                // backslash, so the path is a Windows path.
                FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                UserSettingINI = fileInfo.Directory.FullName + "\\UserSetting.ini";
            }
            this.eventPlatformFactory = eventPlatformFactory;
            viewModel = this.DataContext as SymbolPickerViewModel;
            viewModel.view = this;
            this.viewModel.SetService();
            // The widget menu is read once per process into the static map; each line is title,
            // main, script and only title to script is kept, with later lines overwriting earlier
            // ones for the same title.
            if (dict_StartUpParam.Count == 0)
            {
                // The culture folder copy is preferred, and the root copy is used only when it is
                // missing. With neither file the map stays empty and the next constructor tries
                // again.
                String file_path = Prop.AppCulturePath + "widget_menu.txt";
                if (!File.Exists(file_path))
                {
                    file_path = Prop.AppRootPath + "widget_menu.txt";
                }
                if (File.Exists(file_path))
                {
                    using (StreamReader file = new StreamReader(file_path))
                    {
                        string line = null;
                        while ((line = file.ReadLine()) != null)
                        {
                            // Blank lines, lines starting with // and section lines starting with
                            // [ are skipped; the start tests run on the untrimmed line, so a
                            // comment line with leading spaces is parsed like data.
                            if (line.Trim() != "" && !line.StartsWith("//") && !line.StartsWith("["))
                            {
                                string[] split = line.Trim().Split(',');
                                // The first field is ignored and the second is the title, so a
                                // line with a single field adds nothing. For example
                                // 'x,Quotes,Main,Run' maps Quotes to Run, and 'x,Quotes' maps
                                // Quotes to an empty string.
                                if (split.Length > 1)
                                {
                                    string title = split[1];
                                    string main = "";
                                    if (split.Length > 2)
                                    {
                                        main = split[2];
                                    }
                                    string script = "";
                                    if (split.Length > 3)
                                    {
                                        script = split[3];
                                    }
                                    dict_StartUpParam[title] = script;
                                }
                            }
                        }
                        file.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Stores the host window and loads this region's saved exchange, type and product from the
        /// settings file into the static maps. Those saved values can preselect the first fill only
        /// if this runs before the control's Loaded event builds the exchange box.
        /// </summary>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
            // Saved choices are kept per parent region type name, so pickers opened from different
            // region types remember separate selections.
            if (this.mdiWindow.ParentRegionTypeList.Count > 0 && this.mdiWindow.ParentRegionTypeList[0] != null)
            {
                RegionTypeName = this.mdiWindow.ParentRegionTypeList[0].Name;
                if (RegionTypeName == null)
                {
                    RegionTypeName = "";
                }
                // Without the file the maps keep whatever an earlier picker stored for the same
                // region, or nothing, in which case the first item of each level is chosen.
                if (File.Exists(UserSettingINI))
                {
                    string selected_exchange = Util.ReadString("SymbolPicker2", "Exchange_" + RegionTypeName, "", UserSettingINI);
                    string selected_type = Util.ReadString("SymbolPicker2", "Type_" + RegionTypeName, "", UserSettingINI);
                    string selected_product = Util.ReadString("SymbolPicker2", "Product_" + RegionTypeName, "", UserSettingINI);
                    dict_selected_exchange[RegionTypeName] = selected_exchange;
                    dict_selected_type[RegionTypeName] = selected_type;
                    dict_selected_product[RegionTypeName] = selected_product;
                }
            }
        }
        public Guid GetChannelId()
        {
            return this.channel;
        }
        /// <summary>
        /// Fetches the event platform for the new channel and subscribes the message handler on it,
        /// so later picks are published on that channel.
        /// </summary>
        public void SetChannelId(Guid guid)
        {
            this.channel = guid;
            this.eventPlatform = this.eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            SubScribeOnEventPlatformMessage();
        }
        /// <summary>
        /// Undoes what this view registered: the channel handler, the view model's services,
        /// messages registered on Func for this object, and the view model's underlying
        /// subscriptions through UnUsbUnderlyingF.
        /// </summary>
        public void Dispose()
        {
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            if (viewModel != null)
            {
                viewModel.UnSetService();
            }
            Func.UnRegisterAllMessage(this);
            viewModel.UnUsbUnderlyingF();
        }
        public virtual void SetFocus() { }
        /// <summary>
        /// When true, MdiChildClose closes only this content's mask in the host window, passing the
        /// cancel flag, instead of closing the window itself.
        /// </summary>
        public bool IsAppendContent { get; set; }
        public void ResetState()
        {
        }
        void OnEventPlatformMessage(object obj)
        {
            EventPlatformArgs args = obj as EventPlatformArgs;
            if (args != null)
            {
                if (args.Guid == this.channel)
                {
                }
            }
        }
        /// <summary>
        /// Unsubscribing first keeps the handler from being added twice when this runs again for
        /// the same platform.
        /// </summary>
        public void SubScribeOnEventPlatformMessage()
        {
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }
            // Subscribe is called even when no platform was fetched, in which case this throws.
            this.eventPlatform.Subscribe(this.OnEventPlatformMessage);
        }
        public void UnSubScribeOnEventPlatformMessage()
        {
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }
        }
        /// <summary>
        /// Copied into every outgoing message; set only when the open parameter is an
        /// OpenAddNewTabWidgetEventPlatformArgs.
        /// </summary>
        private bool isAddNewTab = false;
        public bool IsAddNewTab
        {
            get
            {
                return isAddNewTab;
            }
            set
            {
                if (isAddNewTab != value)
                {
                    isAddNewTab = value;
                }
            }
        }

        /// <summary>
        /// Collects the pick and sends it as an AddNewTab message: the selected list item when the
        /// symbol list has items, otherwise every checked grid cell. Grid cells are read calls
        /// first, then puts, each in collection order; since call months are stored in reverse,
        /// months A, B, C give calls from C, B, A and then puts from A, B, C.
        /// </summary>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            TCoreAPI.Logger.Debug(this, "[OK_Button_Click] 1");
            List<SymbolInfoBase> args_eventPlatFormArgs = new List<SymbolInfoBase>();
            // A non-empty symbol list means a list-style product is shown, and the grid is ignored
            // even if it still holds checked boxes.
            if (listBox_symbol.Items.Count > 0)
            {
                TCoreAPI.Logger.Debug(this, "[OK_Button_Click] 2");
                if (listBox_symbol.SelectedItem != null)
                {
                    TCoreAPI.Logger.Debug(this, "[OK_Button_Click] 3");
                    ListBoxItem listBoxItem = listBox_symbol.SelectedItem as ListBoxItem;
                    // The Tag holds the SymbolInfoBase stored when the list was filled, so the
                    // message carries the full record, not the shown text.
                    args_eventPlatFormArgs.Add(listBoxItem.Tag as SymbolInfoBase);
                    TCoreAPI.Logger.Debug(this, "[OK_Button_Click] 4");
                }
                if (args_eventPlatFormArgs.Count == 0)
                {
                    TCoreAPI.Logger.Debug(this, "[OK_Button_Click] 5");
                    return;
                }
                // Only one selected list item is sent, wrapped in a list so receivers handle list
                // and grid picks alike.
                FireSymbolSelectedEvent(args_eventPlatFormArgs, EventPlatformChannelEnum.AddNewTab, false);
                TCoreAPI.Logger.Debug(this, "[OK_Button_Click] 6");
            }
            else
            {
                foreach (Month2DArrayViewItemModel month2DArrayViewItemModel in this.viewModel.CallItemsSource)
                {
                    foreach (SymbolInfo2DArrayViewItemModel viewItemModel in month2DArrayViewItemModel.ItemsSource)
                    {
                        if (viewItemModel.IsChecked)
                        {
                            args_eventPlatFormArgs.Add((SymbolInfoBase)viewItemModel.SymbolInfoBase);
                        }
                    }
                }
                foreach (Month2DArrayViewItemModel month2DArrayViewItemModel in this.viewModel.PutItemsSource)
                {
                    foreach (SymbolInfo2DArrayViewItemModel viewItemModel in month2DArrayViewItemModel.ItemsSource)
                    {
                        if (viewItemModel.IsChecked)
                        {
                            args_eventPlatFormArgs.Add((SymbolInfoBase)viewItemModel.SymbolInfoBase);
                        }
                    }
                }
                if (isSynU)
                {
                    // A spread needs exactly two legs taken in grid order, calls before puts;
                    // further checked boxes are ignored.
                    if (args_eventPlatFormArgs.Count < 2)
                    {
                        return;
                    }
                    // Under the checkbox rules for spread mode, the two legs are normally the call
                    // and the put at one strike of one month, in that order.
                    string sourceCode1 = args_eventPlatFormArgs[0].Symbol;
                    string sourceCode2 = args_eventPlatFormArgs[1].Symbol;
                    // The spread symbol joins the spread prefix, the first leg's full symbol, and
                    // segments 5 and 6 (plus 7 when present) of the second leg. The second leg
                    // must have at least seven dot-separated segments or the index throws.
                    string spreadSymbol = sourceCode2.Split('.').Length == 8 ? m_strSpreadSymbolTitle + "." + sourceCode1 + "." + sourceCode2.Split('.')[5] + "." + sourceCode2.Split('.')[6] + "." + sourceCode2.Split('.')[7] :
                        m_strSpreadSymbolTitle + "." + sourceCode1 + "." + sourceCode2.Split('.')[5] + "." + sourceCode2.Split('.')[6];
                    // This payload is a list of strings, spread symbol then both legs, not of
                    // SymbolInfoBase, so FireSymbolSelectedEvent skips its symbol log line for it.
                    List<string> eventSymbols = new List<string>();
                    eventSymbols.Add(spreadSymbol);
                    eventSymbols.Add(sourceCode1);
                    eventSymbols.Add(sourceCode2);
                    FireSymbolSelectedEvent(eventSymbols, EventPlatformChannelEnum.AddNewTab, false);
                }
                else
                {
                    if (args_eventPlatFormArgs.Count == 0)
                    {
                        return;
                    }
                    FireSymbolSelectedEvent(args_eventPlatFormArgs, EventPlatformChannelEnum.AddNewTab, false);
                }
            }
            // The window closes only after something was sent; every early return above leaves it
            // open.
            MdiChildClose(false);
        }
        /// <summary>
        /// Builds one AddNewTab message with the payload, the add-new-tab flag, the add type, the
        /// merge flag and, when this window's title is in the widget menu map, its script as
        /// StartUpParam, then sends it to exactly one target. Any exception is logged and the
        /// message is dropped, and the OK handler closes the window either way.
        /// </summary>
        protected void FireSymbolSelectedEvent(object args, EventPlatformChannelEnum eventPlatformChannelEnum, bool isMerge)
        {
            try
            {
                Guid guid = GetChannelId();
                TCoreAPI.Logger.Debug(this, "[FireSymbolSelectedEvent] Guid=" + guid.ToString());
                AddNewTabEventPlatformArgs eventPlatFormArgs = new AddNewTabEventPlatformArgs(this, GetChannelId());
                eventPlatFormArgs.SetChannel(eventPlatformChannelEnum);
                List<SymbolInfoBase> symbolList = args as List<SymbolInfoBase>;
                if (symbolList != null)
                {
                    // Assumes a non-empty list; an empty one throws here and is logged by the
                    // catch below.
                    TCoreAPI.Logger.Debug(this, "[FireSymbolSelectedEvent] args " + symbolList[0].Symbol);
                }
                eventPlatFormArgs.Args = args;
                eventPlatFormArgs.IsAddNewTab = IsAddNewTab;
                eventPlatFormArgs.AddType = AddType;
                eventPlatFormArgs.IsMergeTab = isMerge;
                if (this.mdiWindow != null)
                {
                    string title = this.mdiWindow.GetTitle();
                    if (!string.IsNullOrEmpty(title))
                    {
                        if (dict_StartUpParam.ContainsKey(title))
                        {
                            eventPlatFormArgs.StartUpParam = dict_StartUpParam[title];
                        }
                    }
                }
                // The channel's event platform takes precedence; without it the message goes to
                // this window, or else to the window that opened the picker.
                if (this.eventPlatform != null)
                {
                    eventPlatform.Publish(eventPlatFormArgs);
                }
                else
                {
                    if (this.mdiWindow != null)
                    {
                        this.mdiWindow.SendMessage(eventPlatFormArgs);
                    }
                    else if (this.ownerWidgetsMdiWindow != null)
                    {
                        this.ownerWidgetsMdiWindow.SendMessage(eventPlatFormArgs);
                    }
                }
            }
            catch (Exception e)
            {
                TCoreAPI.Logger.Exception(this, e);
            }
        }
        /// <summary>
        /// Cancel passes true as the cancel flag, which reaches CloseMask when the picker is
        /// appended content.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            MdiChildClose(true);
        }
        /// <summary>
        /// Closes this content's mask or the whole host window depending on IsAppendContent, then
        /// also closes the opener's mask with a false flag. Failures are logged, not thrown, so a
        /// click handler never sees them.
        /// </summary>
        protected void MdiChildClose(bool isCancel = false)
        {
            try
            {
                if (this.mdiWindow != null)
                {
                    if (IsAppendContent)
                    {
                        mdiWindow.CloseMask(isCancel);
                    }
                    else
                    {
                        mdiWindow.CloseMdiWindow();
                    }
                }
                if (this.ownerWidgetsMdiWindow != null)
                {
                    this.ownerWidgetsMdiWindow.CloseMask(false);
                }
            }
            catch (Exception e)
            {
                TCoreAPI.Logger.Exception(this, e);
            }
        }
        /// <summary>
        /// Applies the opener's settings. JSON settings are read only when the sender is an
        /// IWidget, whose window then becomes the last fallback message target; the add-new-tab
        /// flag is applied for any sender. Settings read by the loaders, such as DisableExchange,
        /// affect the first fill only if this runs before Loaded builds the exchange box.
        /// </summary>
        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            try
            {
                IWidget sender = openWidgetEventPlatformArgs.Sender as IWidget;
                if (sender != null)
                {
                    this.ownerWidgetsMdiWindow = sender.MdiWindow;
                    if (!String.IsNullOrEmpty(openWidgetEventPlatformArgs.Param))
                    {
                        try
                        {
                            // Only a JSON object yields a JObject; any other JSON value leaves
                            // jObj null and every setting is skipped.
                            JObject jObj = JsonConvert.DeserializeObject(openWidgetEventPlatformArgs.Param) as JObject;
                            int enableSynU;
                            // Each setting in the open parameter is optional; a bad or missing
                            // value leaves the default, and a parse failure of the whole JSON is
                            // swallowed.
                            if (jObj != null && jObj["SymbolPickerEnableSynU"] != null && int.TryParse(jObj["SymbolPickerEnableSynU"].ToString(), out enableSynU))
                            {
                                ShowSynU = enableSynU;
                            }
                            int selectMode;
                            if (jObj != null && jObj["SelectMode"] != null && int.TryParse(jObj["SelectMode"].ToString(), out selectMode))
                            {
                                SelectMode = selectMode;
                                // SelectMode 0 and AddType -1 both hide the replace or append
                                // choice, since the caller fixes how the pick is added.
                                if (SelectMode == 0)
                                {
                                    // The collapse is posted to the Dispatcher, so it runs on the
                                    // UI thread after this method returns.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                        stackPanel_addType.Visibility = Visibility.Collapsed;
                                    }));
                                }
                            }
                            int addType;
                            if (jObj != null && jObj["AddType"] != null && int.TryParse(jObj["AddType"].ToString(), out addType))
                            {
                                AddType = addType;
                                if (AddType == -1)
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                        stackPanel_addType.Visibility = Visibility.Collapsed;
                                    }));
                                }
                            }
                            // Kept as raw text. For example 'FUT,OPT' keeps futures and options
                            // entries and drops stock entries when the type list is built.
                            if (jObj != null && jObj["SymbolTypeFilter"] != null)
                            {
                                SymbolTypeFilter = jObj["SymbolTypeFilter"].ToString();
                            }
                            if (jObj != null && jObj["DisableExchange"] != null)
                            {
                                // Replaces the whole default list, so the default code is no
                                // longer disabled unless the new text contains it.
                                DisableExchange = jObj["DisableExchange"].ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                // Checked apart from the IWidget test, so the flag is copied for any sender; a
                // plain open argument leaves it unchanged.
                OpenAddNewTabWidgetEventPlatformArgs newTabWidgetEventPlatformArgs = openWidgetEventPlatformArgs as OpenAddNewTabWidgetEventPlatformArgs;
                if (newTabWidgetEventPlatformArgs != null)
                {
                    this.IsAddNewTab = newTabWidgetEventPlatformArgs.IsAddNewTab;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Starts the cascade: filling the exchange box selects an item, which raises the exchange
        /// handler, which selects a type, and so on down to the product.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            GetSymbolClassifications();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Fills the exchange box from a query with only the classify argument, then selects the
        /// exchange saved for this region, or the first item when none matches.
        /// </summary>
        private void GetSymbolClassifications()
        {
            // The exchange list is built once; reloading the control keeps the existing items and
            // selection.
            if (comboBox_exchange.Items.Count > 0)
            {
                return;
            }
            string result = QuoteService.GetSymbolClassifications(classify, "", "", "", "");

            if (string.IsNullOrEmpty(result))
            {
                return;
            }
            // With a reply of 'A,Alpha|B,' two items are added, Alpha tagged A and B tagged B.
            string[] ret_array = result.Split('|');
            int selectedIndex = -1;
            foreach (string item in ret_array)
            {
                string[] split = item.Split(',');
                // Each entry is "key,name"; an entry without a comma throws, and an empty name
                // shows the key.
                string key = split[0];
                string value = split[1];
                if (string.IsNullOrEmpty(value))
                {
                    value = key;
                }
                // This is a substring test on the disabled string, so any key contained in it is
                // skipped, not only whole codes.
                if (DisableExchange.Contains(key))
                {
                    continue;
                }
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = value;
                comboBoxItem.Tag = key;
                comboBox_exchange.Items.Add(comboBoxItem);
                string selected_exchange = "";
                string selected_type = "";
                string selected_product = "";
                dict_selected_exchange.TryGetValue(RegionTypeName, out selected_exchange);
                dict_selected_type.TryGetValue(RegionTypeName, out selected_type);
                dict_selected_product.TryGetValue(RegionTypeName, out selected_product);
                if (selected_exchange == null) { selected_exchange = ""; }
                if (selected_type == null) { selected_type = ""; }
                if (selected_product == null) { selected_product = ""; }
                // Only the exchange is compared here; if the reply repeats a key the last match
                // wins, and a saved exchange that is now disabled never matches.
                if (key == selected_exchange)
                {
                    selectedIndex = comboBox_exchange.Items.IndexOf(comboBoxItem);
                }
            }
            // Setting SelectedIndex raises comboBox_exchange_SelectionChanged, which fills the
            // type list.
            if (selectedIndex < 0)
            {
                if (comboBox_exchange.Items.Count > 0)
                {
                    comboBox_exchange.SelectedIndex = 0;
                }
            }
            else
            {
                comboBox_exchange.SelectedIndex = selectedIndex;
            }
        }

        /// <summary>
        /// Rebuilds the type list for the selected exchange: orders it by the global exchange
        /// search order, applies the type filter and the SynU rule, then selects the saved type or
        /// the first one, which raises the type handler.
        /// </summary>
        private void comboBox_exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the list can raise the type handler with no selection, which clears every
            // lower level and returns.
            listBox_type.Items.Clear();
            if (comboBox_exchange.SelectedIndex < 0)
            {
                return;
            }
            ComboBoxItem comboBoxItem = comboBox_exchange.SelectedItem as ComboBoxItem;
            string selected_exchange = "";
            string selected_type = "";
            string selected_product = "";
            dict_selected_exchange.TryGetValue(RegionTypeName, out selected_exchange);
            dict_selected_type.TryGetValue(RegionTypeName, out selected_type);
            dict_selected_product.TryGetValue(RegionTypeName, out selected_product);
            // TryGetValue leaves null for a region with no entry; these lines turn that into an
            // empty string, here and in the other handlers, so the comparisons and queries below
            // get text.
            if (selected_exchange == null) { selected_exchange = ""; }
            if (selected_type == null) { selected_type = ""; }
            if (selected_product == null) { selected_product = ""; }
            // Changing exchange clears the saved type so the first type of the new exchange is
            // chosen.
            if (selected_exchange != (string)comboBoxItem.Tag)
            {
                selected_exchange = (string)comboBoxItem.Tag;
                selected_type = "";
                dict_selected_exchange[RegionTypeName] = selected_exchange;
                dict_selected_type[RegionTypeName] = selected_type;
                // The exchange and the emptied type are written together, so the file never pairs
                // the new exchange with the old exchange's type.
                Util.WriteString("SymbolPicker2", "Exchange_" + RegionTypeName, selected_exchange, UserSettingINI);
                Util.WriteString("SymbolPicker2", "Type_" + RegionTypeName, selected_type, UserSettingINI);
            }
            // With only the exchange filled, the query returns that exchange's types.
            string result = QuoteService.GetSymbolClassifications(classify, selected_exchange, "", "", "");

            if (string.IsNullOrEmpty(result))
            {
                return;
            }
            string[] ret_array = result.Split('|');
            List<string> listret_array;
            // Any exception while ordering or filtering falls back to the service order with no
            // type filter.
            try
            {
                string ExchangeOrder = Func.GetAppGlobalPermanentData("Master2_ExchangeSearchOrder", "");
                if (!string.IsNullOrEmpty(ExchangeOrder))
                {
                    // For example, with order 'OPT,FUT' and a reply of
                    // 'x,Stock|y,Futures|z,Options', the list becomes z, y and then x, which the
                    // loop below adds.
                    List<string> list_order = ExchangeOrder.Split(',').ToList<string>();
                    listret_array = new List<string>();
                    // The global order string lists STK, FUT and OPT codes; for each code the
                    // first entry whose text has the matching word is moved up, and the rest keep
                    // the service order after them.
                    foreach (string key in list_order)
                    {
                        foreach (string item in ret_array)
                        {
                            if (key == "STK" && item.Contains("Stock"))
                            {
                                listret_array.Add(item);
                                break;
                            }
                            if (key == "FUT" && item.Contains("Futures"))
                            {
                                listret_array.Add(item);
                                break;
                            }
                            if (key == "OPT" && item.Contains("Options"))
                            {
                                listret_array.Add(item);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    listret_array = ret_array.ToList<string>();
                }
                // Appending every entry not yet present keeps, in service order, the entries the
                // global order did not name.
                foreach (string item in ret_array)
                {
                    if (!listret_array.Contains(item))
                    {
                        listret_array.Add(item);
                    }
                }
                // A non-empty type filter drops option, future and stock entries whose code or
                // word it does not contain.
                if (!String.IsNullOrEmpty(SymbolTypeFilter))
                {
                    if (!SymbolTypeFilter.Contains("OPT") && !SymbolTypeFilter.Contains("Options"))
                    {
                        foreach (string item in listret_array.ToList<string>())
                        {
                            if (item.Contains("Options"))
                            {
                                listret_array.Remove(item);
                            }
                        }
                    }
                    if (!SymbolTypeFilter.Contains("FUT") && !SymbolTypeFilter.Contains("Futures"))
                    {
                        foreach (string item in listret_array.ToList<string>())
                        {
                            if (item.Contains("Futures"))
                            {
                                listret_array.Remove(item);
                            }
                        }
                    }
                    if (!SymbolTypeFilter.Contains("STK") && !SymbolTypeFilter.Contains("Stock"))
                    {
                        foreach (string item in listret_array.ToList<string>())
                        {
                            if (item.Contains("Stock"))
                            {
                                listret_array.Remove(item);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                listret_array = ret_array.ToList<string>();
            }
            int selectedIndex = -1;
            foreach (string item in listret_array)
            {
                string[] split = item.Split(',');
                string key = split[0];
                string value = split[1];
                if (string.IsNullOrEmpty(value))
                {
                    value = key;
                }
                // ShowSynU 0 hides the SynU type, 2 shows only it, other values show everything.
                if (ShowSynU == 0 && key == "SynU") //不給找SynU
                {
                    continue;
                }
                if (ShowSynU == 2 && key != "SynU") //只給找SynU
                {
                    continue;
                }
                ListBoxItem listBoxItem = new ListBoxItem();
                listBoxItem.FontSize = 13;
                listBoxItem.Content = value;
                listBoxItem.Tag = key;
                listBox_type.Items.Add(listBoxItem);
                // If several visible entries have the saved key, the last one is selected.
                if (key == selected_type)
                {
                    selectedIndex = listBox_type.Items.IndexOf(listBoxItem);
                }
            }
            if (selectedIndex >= 0)
            {
                listBox_type.SelectedIndex = selectedIndex;
            }
            else
            {
                if (listBox_type.Items.Count > 0)
                {
                    listBox_type.SelectedIndex = 0;
                }
                else
                {
                    // An exchange with no visible types is removed and the first remaining
                    // exchange is selected, which reruns this handler.
                    comboBox_exchange.Items.Remove(comboBox_exchange.SelectedItem);
                    if (comboBox_exchange.Items.Count > 0)
                    {
                        comboBox_exchange.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Resets spread mode and every lower level, saves the chosen type, clearing the saved
        /// product when the type changed, then queries the type's contents, which are either a flat
        /// list of symbols or the product box.
        /// </summary>
        private void listBox_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            isSynU = false;
            listBox_symbol.Items.Clear();

            // The grid collections are cleared here on the UI thread; a worker still running for
            // an earlier product clears them again in its UI callback before refilling.
            viewModel.CallItemsSource.Clear();
            viewModel.PutItemsSource.Clear();
            viewModel.StrikeItemsSource.Clear();

            comboBox_product.Items.Clear();
            if (listBox_type.SelectedIndex < 0)
            {
                return;
            }

            string selected_exchange = "";
            string selected_type = "";
            string selected_product = "";
            dict_selected_exchange.TryGetValue(RegionTypeName, out selected_exchange);
            dict_selected_type.TryGetValue(RegionTypeName, out selected_type);
            dict_selected_product.TryGetValue(RegionTypeName, out selected_product);
            if (selected_exchange == null) { selected_exchange = ""; }
            if (selected_type == null) { selected_type = ""; }
            if (selected_product == null) { selected_product = ""; }
            ListBoxItem listBoxItem = listBox_type.SelectedItem as ListBoxItem;
            // The saved product is cleared only when the type actually changes, so reselecting the
            // saved type keeps its product preselected.
            if (selected_type != (string)listBoxItem.Tag)
            {
                selected_type = (string)listBoxItem.Tag;
                selected_product = "";
                dict_selected_type[RegionTypeName] = selected_type;
                dict_selected_product[RegionTypeName] = selected_product;
                Util.WriteString("SymbolPicker2", "Type_" + RegionTypeName, selected_type, UserSettingINI);
                Util.WriteString("SymbolPicker2", "Product_" + RegionTypeName, selected_product, UserSettingINI);
            }
            // With exchange and type filled, the query returns the type's products or symbols.
            string result = QuoteService.GetSymbolClassifications(classify, selected_exchange, selected_type, "", "");

            if (string.IsNullOrEmpty(result))
            {
                return;
            }
            string[] ret_array = result.Split('|');
            int selectedIndex = -1;
            foreach (string item in ret_array)
            {
                string[] split = item.Split(',');
                string key = split[0];
                string value = split[1];
                if (string.IsNullOrEmpty(value))
                {
                    value = key;
                }
                // A result starting with this prefix is a list of symbols rather than products, so
                // it fills the symbol list and hides the product box and grid.
                if (result.StartsWith("TC.S"))
                {
                    ListBoxItem symbolListItem = new ListBoxItem();
                    symbolListItem.FontSize = 13;
                    // Keys the info service does not know are left out of the list.
                    SymbolInfoBase symbolInfo = SymbolInfoService.GetSymbolInfo(key);
                    if (symbolInfo != null)
                    {
                        // The list shows the trade symbol and the name separated by a full-width
                        // space.
                        symbolListItem.Content = symbolInfo.TradeSymbol + "　" + symbolInfo.SymbolName;
                        symbolListItem.Tag = symbolInfo;
                        listBox_symbol.Items.Add(symbolListItem);
                    }
                }
                else
                {
                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                    comboBoxItem.Content = value;
                    comboBoxItem.Tag = key;
                    comboBox_product.Items.Add(comboBoxItem);
                    if (selected_product == key)
                    {
                        selectedIndex = comboBox_product.Items.IndexOf(comboBoxItem);
                    }
                }
            }
            if (result.StartsWith("TC.S"))
            {
                comboBox_product.Visibility = Visibility.Collapsed;
                grid_option.Visibility = Visibility.Collapsed;
            }
            else
            {
                comboBox_product.Visibility = Visibility.Visible;
                grid_option.Visibility = Visibility.Visible;
                // Index 0 is never taken from the saved product here, but the fallback selects
                // index 0 anyway, so the result is the same.
                if (selectedIndex > 0)
                {
                    comboBox_product.SelectedIndex = selectedIndex;
                }
                else
                {
                    if (comboBox_product.Items.Count > 0)
                    {
                        comboBox_product.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the chosen product and fills the symbol area in one of three ways, picked from the
        /// reply and the exchange: a flat symbol list, a list built one level deeper for the OGS
        /// exchange, or the option grid loaded on a worker thread.
        /// </summary>
        private void comboBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the symbol list is cleared here; the grid collections are cleared by the type
            // handler and by the worker's UI callback.
            listBox_symbol.Items.Clear();
            if (comboBox_product.SelectedIndex < 0)
            {
                return;
            }
            string selected_exchange = "";
            string selected_type = "";
            string selected_product = "";
            dict_selected_exchange.TryGetValue(RegionTypeName, out selected_exchange);
            dict_selected_type.TryGetValue(RegionTypeName, out selected_type);
            dict_selected_product.TryGetValue(RegionTypeName, out selected_product);
            if (selected_exchange == null) { selected_exchange = ""; }
            if (selected_type == null) { selected_type = ""; }
            if (selected_product == null) { selected_product = ""; }
            ComboBoxItem comboBoxItem = comboBox_product.SelectedItem as ComboBoxItem;
            {
                // Unlike the upper levels, the product is saved on every selection, even when it
                // equals the saved one.
                selected_product = (string)comboBoxItem.Tag;
                dict_selected_product[RegionTypeName] = selected_product;
                Util.WriteString("SymbolPicker2", "Product_" + RegionTypeName, selected_product, UserSettingINI);
            }

            // With the product filled, the query returns its symbols or its months.
            string result = QuoteService.GetSymbolClassifications(classify, selected_exchange, selected_type, selected_product, "");

            if (string.IsNullOrEmpty(result))
            {
                return;
            }
            string[] ret_array = result.Split('|');
            // A result starting with this prefix is a list of symbols for the product.
            if (result.StartsWith("TC.F"))
            {
                foreach (string item in ret_array)
                {
                    string[] split = item.Split(',');
                    string key = split[0];
                    string value = split[1];
                    if (String.IsNullOrEmpty(value))
                    {
                        value = key;
                    }
                    ListBoxItem symbolListItem = new ListBoxItem();
                    symbolListItem.FontSize = 13;
                    // Unknown keys are skipped; known ones show only their name, and the entry's
                    // own name field is not used.
                    SymbolInfoBase symbolInfo = SymbolInfoService.GetSymbolInfo(key);
                    if (symbolInfo != null)
                    {
                        symbolListItem.Content = symbolInfo.SymbolName;
                        symbolListItem.Tag = symbolInfo;
                        TCoreAPI.Logger.Debug(this, "[comboBox_product_SelectionChanged] key=" + key);
                        TCoreAPI.Logger.Debug(this, "[comboBox_product_SelectionChanged] symbolInfo.Symbol=" + symbolInfo.Symbol);
                        listBox_symbol.Items.Add(symbolListItem);
                    }
                }
            }
            else if (selected_exchange == "OGS")
            {
                // Each product entry is queried one level deeper with its key as the fifth
                // argument, and every key that comes back becomes its own list item.
                foreach (string item in ret_array)
                {
                    string product_key = item.Split(',')[0];
                    string result2 = QuoteService.GetSymbolClassifications(classify, selected_exchange, selected_type, selected_product, product_key);
                    string[] ret2_array = result2.Split('|');

                    foreach (string item2 in ret2_array)
                    {
                        string[] split2 = item2.Split(',');
                        string key = split2[0];
                        string value = "";
                        if (selected_exchange == "OGS")
                        {
                            // Any failure in the name lookup is swallowed, and a key still without
                            // a name is shown as itself below.
                            try
                            {
                                //option可能會沒有值，要另外從 SymbolInfo 中取得 Display Name。
                                value = Util.GetSymbolName(key);
                                if (string.IsNullOrEmpty(value))
                                {
                                    // Names found this way are cached in the static map across all
                                    // pickers.
                                    if (!dict_iv_name.TryGetValue(key, out value))
                                    {
                                        // This query passes the exchange first instead of the
                                        // classify constant, so every argument sits one place
                                        // earlier; the first entry whose key matches supplies the
                                        // name, which is then cached.
                                        string result2_other = QuoteService.GetSymbolClassifications(selected_exchange, selected_type, selected_product, product_key, "");
                                        string[] ret2_array_other = result2_other.Split('|');
                                        foreach (string item2_other in ret2_array_other)
                                        {
                                            string[] split2_other = item2_other.Split(',');
                                            if (split2_other[0] == key)
                                            {
                                                value = split2_other[1];
                                                dict_iv_name[key] = value;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            if (split2.Length > 1)
                            {
                                value = split2[1];
                            }
                            if (String.IsNullOrEmpty(value) || value == key)
                            {
                                value = Util.GetSymbolName(key);
                            }
                        }
                        if (String.IsNullOrEmpty(value))
                        {
                            value = key;
                        }
                        ListBoxItem symbolListItem = new ListBoxItem();
                        symbolListItem.FontSize = 13;
                        SymbolInfoBase symbolInfo = SymbolInfoService.GetSymbolInfo(key);
                        // A symbol unknown to the info service gets a stand-alone option record so
                        // it can still be sent.
                        if (symbolInfo == null)
                        {
                            symbolInfo = SymbolInfoBase.CreateSymbolInfo(SymbolType.Option);
                            symbolInfo.Symbol = key;
                            symbolInfo.Name = value;
                            symbolInfo.SymbolName = value;
                            symbolInfo.ShortName = value;
                            symbolInfo.Tag = key;
                            symbolInfo.TradeSymbol = key;
                        }
                        symbolListItem.Content = symbolInfo.SymbolName;
                        symbolListItem.Tag = symbolInfo;
                        listBox_symbol.Items.Add(symbolListItem);
                    }
                }

            }
            else
            {
                // Set on the UI thread before the worker starts and cleared in the worker's UI
                // callback, so it spans the whole load.
                viewModel.IsLoading = true;
                // The grid is built on a plain worker thread; only the fields and local
                // dictionaries are touched here, and every change to the bound collections is
                // posted back through the Dispatcher, because the ObservableCollections behind the
                // ItemsControls belong to the UI thread.
                new Thread(() => { lock (gridLoadLock)
                {
                    // These fields are cleared inside the lock, so the results of an earlier
                    // worker are replaced only after that worker has drawn them.
                    list_month.Clear();
                    list_strike.Clear();
                    dict_dispayStrike.Clear();
                    dict_symbol_call.Clear();
                    dict_symbol_put.Clear();
                    // The view model's underlying subscriptions and month maps are reset before
                    // the new months are read, so old underlyings are not carried into this grid.
                    viewModel.UnUsbUnderlyingF();
                    viewModel.dict_month_underlyingF.Clear();
                    viewModel.dict_month_showATM.Clear();

                    // The product reply lists months; each entry's key is kept as the month, in
                    // reply order.
                    foreach (string item in ret_array)
                    {
                        string[] split = item.Split(',');
                        string key = split[0];
                        string value = split[1];
                        if (string.IsNullOrEmpty(value))
                        {
                            value = key;
                        }
                        string month = key;
                        list_month.Add(month);
                    }

                    // Month to strike key to option record, one map for calls and one for puts. A
                    // month is added only when it has a call, and on the put side only when a
                    // matching put exists.
                    Dictionary<string, Dictionary<string, OptionSymbolInfo>> dict_month_strke_symbolInfo_c = new Dictionary<string, Dictionary<string, OptionSymbolInfo>>();
                    Dictionary<string, Dictionary<string, OptionSymbolInfo>> dict_month_strke_symbolInfo_p = new Dictionary<string, Dictionary<string, OptionSymbolInfo>>();
                    // HOT and HOT2 come from the first call seen and each mark at most one month
                    // as hot.
                    string HOT = "";
                    string HOT2 = "";
                    Dictionary<string, decimal> dict_atm1_price = new Dictionary<string, decimal>();
                    Dictionary<string, decimal> dict_atm2_price = new Dictionary<string, decimal>();
                    // Holds the exchange segment of the last symbol seen; after the loop it
                    // decides how the strikes are sorted.
                    string exchange = "";
                    for (int i = 0; i < list_month.Count; i++)
                    {
                        string month = list_month[i];
                        // The month key with '.Call' appended asks for the month's call series;
                        // the reply is split on commas and only its first field is used as the
                        // series key.
                        string result2 = QuoteService.GetSymbolClassifications(classify, selected_exchange, selected_type, selected_product, month + ".Call");

                        string[] ret2_array = result2.Split(',');

                        //call
                        string symb_c = ret2_array[0];
                        // A non-empty SetPRIADJ value marks an adjusted series. For example a
                        // fourth segment 'ABCM' with signal 'M' becomes 'ABC', and the key is
                        // rebuilt from segments 0 to 4, so the series key must have at least five
                        // segments.
                        string initSignal = Util.GetSingleInstrumentInfo("SetPRIADJ", ret2_array[0]);
                        if (!String.IsNullOrEmpty(initSignal))
                        {
                            string[] symb_c_arr = ret2_array[0].Split('.');
                            if (symb_c_arr.Length > 2)
                            {
                                exchange = symb_c_arr[2];
                            }
                            if (exchange == "SSE" || exchange == "SZSE")
                            {
                                string symb3 = symb_c_arr[3];
                                // For SSE and SZSE the adjustment signal is stripped from the end
                                // of the fourth segment so the key matches the unadjusted series;
                                // the segment must be at least as long as the signal or Substring
                                // throws.
                                symb3 = symb3.Substring(0, symb3.Length - initSignal.Length);
                                symb_c = symb_c_arr[0] + "." + symb_c_arr[1] + "." + symb_c_arr[2] + "." + symb3 + "." + symb_c_arr[4];
                            }
                        }
                        // The series key returns the month's contract symbols; only those
                        // containing '.C.' are processed, and each put is reached by rewriting its
                        // call's symbol.
                        List<string> symbs = SymbolInfoService.GetSymbolListBySymbolKey(symb_c);

                        string symb_c_first = "";
                        // These are declared per month, so the ATM walk never pairs a strike with
                        // one from another month, and price stays zero for a month whose
                        // underlying has no cached price.
                        decimal price = new decimal();
                        decimal price_prev = new decimal();
                        decimal price2 = new decimal();
                        foreach (string symb_c_item in symbs)
                        {
                            // The underlying and its last price are looked up once per month from
                            // the first symbol seen, so every strike in the month is compared
                            // against that one price.
                            if (!viewModel.dict_month_underlyingF.ContainsKey(month))
                            {
                                string underlyingF = Util.GetUnderlying_F(symb_c_item);
                                // Storing the underlying per month lets the UI callback subscribe
                                // each distinct underlying once; the month's showATM flag starts
                                // false.
                                viewModel.dict_month_underlyingF[month] = underlyingF;
                                viewModel.dict_month_showATM[month] = false;
                                SymbolPickerViewModel.dict_underlying_price.TryGetValue(underlyingF, out price);
                            }
                            if (symb_c_item.Contains(".C."))
                            {
                                SymbolInfoBase symbolInfo = SymbolInfoService.GetSymbolInfo(symb_c_item);
                                if (symbolInfo != null)
                                {
                                    // The strike list is replaced by each call's class strike
                                    // list, so the last call seen decides the rows for every
                                    // month.
                                    list_strike = symbolInfo.ClassTypeInfo.StrikeList.ToList<string>();
                                    OptionSymbolInfo optionSymbolInfo = symbolInfo as OptionSymbolInfo;
                                    if (optionSymbolInfo != null)
                                    {
                                        string[] symb_c_item_arr = symb_c_item.Split('.');
                                        string strike = optionSymbolInfo.Strike;
                                        string initSignal2 = Util.GetSingleInstrumentInfo("SetPRIADJ", optionSymbolInfo.Symbol);
                                        if (symb_c_item_arr.Length > 2)
                                        {
                                            exchange = symb_c_item_arr[2];
                                        }
                                        if (!String.IsNullOrEmpty(initSignal2))
                                        {
                                            if (exchange == "SSE" || exchange == "SZSE")
                                            {
                                                // The signal is appended to the strike so adjusted
                                                // and unadjusted contracts at the same price get
                                                // separate rows.
                                                strike += initSignal2;
                                            }
                                        }
                                        // A strike that does not parse counts as zero, so it
                                        // cannot open or close an ATM band.
                                        decimal priceItem = 0;
                                        decimal.TryParse(optionSymbolInfo.Strike, out priceItem);
                                        price_prev = price2;
                                        price2 = priceItem;
                                        // The ATM band is found by walking strikes in the order
                                        // the service returns them: an exact match marks one
                                        // strike, otherwise the pair that brackets the underlying
                                        // price is marked. With underlying 102 and strikes 100
                                        // then 105, 100 becomes ATM1 and 105 ATM2. Nothing is
                                        // marked when either price is zero.
                                        if (price > 0 && price_prev > 0)
                                        {
                                            if (price_prev == price)
                                            {
                                                dict_atm1_price[month] = price_prev;
                                            }
                                            else if (price_prev < price && price < price2)
                                            {
                                                dict_atm1_price[month] = price_prev;
                                                dict_atm2_price[month] = price2;
                                            }
                                        }
                                        if (symbs[0].Contains("SSE") || symbs[0].Contains("SZSE"))
                                        {
                                            if (String.IsNullOrEmpty(symb_c_first))
                                            {
                                                symb_c_first = Util.GetSingleInstrumentInfo("Underlying", symbs[0]);
                                                SymbolInfoBase symbolInfo_u = SymbolInfoService.GetSymbolInfo(symb_c_first);
                                                if (symbolInfo_u != null)
                                                {
                                                    string val2 = symbolInfo_u.TickSize.ToString();
                                                    if (val2.IndexOf('.') > 0)
                                                    {
                                                        val2 = val2.Substring(val2.IndexOf('.') + 1);
                                                    }
                                                }
                                            }
                                        }
                                        string displayStrike3 = strike;
                                        dict_dispayStrike[strike] = displayStrike3;
                                        if (!dict_month_strke_symbolInfo_c.ContainsKey(month))
                                        {
                                            dict_month_strke_symbolInfo_c[month] = new Dictionary<string, OptionSymbolInfo>();
                                        }
                                        // A later call with the same month and strike key replaces
                                        // the earlier record.
                                        dict_month_strke_symbolInfo_c[month][strike] = optionSymbolInfo;
                                        if (String.IsNullOrEmpty(HOT))
                                        {
                                            HOT = optionSymbolInfo.ClassTypeInfo.HOT;
                                            HOT2 = optionSymbolInfo.ClassTypeInfo.HOT2;
                                        }

                                        // The put is found by swapping the call's '.C.' segment
                                        // for '.P.'; a call without a matching put leaves an empty
                                        // put cell in the grid.
                                        string symb_p_item = symb_c_item.Replace(".C.", ".P.");
                                        SymbolInfoBase symbolInfo2 = SymbolInfoService.GetSymbolInfo(symb_p_item);
                                        if (symbolInfo2 != null)
                                        {
                                            OptionSymbolInfo optionSymbolInfo2 = symbolInfo2 as OptionSymbolInfo;
                                            if (optionSymbolInfo2 != null)
                                            {
                                                if (!dict_month_strke_symbolInfo_p.ContainsKey(month))
                                                {
                                                    dict_month_strke_symbolInfo_p[month] = new Dictionary<string, OptionSymbolInfo>();
                                                }
                                                dict_month_strke_symbolInfo_p[month][strike] = optionSymbolInfo2;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    try
                    {
                        // SSE and SZSE strikes may carry a suffix and so are sorted as text;
                        // others are sorted numerically, and a non-numeric strike leaves the list
                        // unsorted.
                        if (exchange == "SSE" || exchange == "SZSE")
                        {
                            list_strike.Sort();
                        }
                        else
                        {
                            list_strike = list_strike.OrderBy(x => decimal.Parse(x)).ToList();
                        }
                    }
                    catch
                    {
                        
                    }
                    // ContextIdle lets the loading text render before the grid is filled; all
                    // reads of the worker's results happen inside this callback, after the thread
                    // has finished writing them.
                    this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        // Clearing again here removes anything added after the type handler's
                        // clear, such as the grid drawn by an earlier worker.
                        this.viewModel.CallItemsSource.Clear();
                        this.viewModel.PutItemsSource.Clear();
                        this.viewModel.StrikeItemsSource.Clear();
                        foreach (string strike in list_strike)
                        {
                            // Every strike in the list must have been seen on a call for some
                            // month, or this lookup throws.
                            string displayStrike = dict_dispayStrike[strike];
                            this.viewModel.StrikeItemsSource.Add(new StrikeItem(displayStrike) { DisplayStrike = displayStrike });
                        }
                        foreach (string month in list_month)
                        {
                            // Each month gets a call column model and a put column model with the
                            // same hot flags.
                            Month2DArrayViewItemModel callMonth = new Month2DArrayViewItemModel();
                            callMonth.Month = month;
                            callMonth.IsHot = month == HOT;
                            callMonth.IsHot2 = month == HOT2;
                            // Calls are inserted at the front so months run right to left toward
                            // the strike column, mirroring the puts which are appended left to
                            // right; with months A, B, C the call side shows C B A | strike | A B
                            // C.
                            viewModel.CallItemsSource.Insert(0, callMonth);

                            Month2DArrayViewItemModel putMonth = new Month2DArrayViewItemModel();
                            putMonth.Month = month;
                            putMonth.IsHot = month == HOT;
                            putMonth.IsHot2 = month == HOT2;
                            viewModel.PutItemsSource.Add(putMonth);

                            // Row of the first ATM cell in this month, -1 when the month has none.
                            int atmRowIndex = -1;
                            foreach (string strike in list_strike)
                            {
                                OptionSymbolInfo optionSymbolInfo = null;
                                // A month with no calls gets no cells on either side, so both of
                                // its columns stay empty.
                                if (dict_month_strke_symbolInfo_c.ContainsKey(month))
                                {
                                    if (!dict_month_strke_symbolInfo_c[month].TryGetValue(strike, out optionSymbolInfo))
                                    {
                                        optionSymbolInfo = null;
                                    }
                                    decimal price;
                                    // A strike that does not parse is retried without its last
                                    // character, which covers strikes carrying the one-character
                                    // adjustment suffix appended for SSE and SZSE; if both parses
                                    // fail the price stays zero.
                                    if (!decimal.TryParse(strike, out price))
                                    {
                                        if (decimal.TryParse(strike.Substring(0, strike.Length - 1), out price))
                                        {
                                        }
                                    }
                                    // A cell is added for every strike, even one with no call
                                    // record, so each filled month column has one row per strike
                                    // and the rows line up with the strike column.
                                    SymbolInfo2DArrayViewItemModel callCell = new SymbolInfo2DArrayViewItemModel(optionSymbolInfo) { Strike = price };
                                    callMonth.ItemsSource.Add(callCell);
                                    // A month that has calls but no put entry at all gets empty
                                    // put cells.
                                    if (!dict_month_strke_symbolInfo_p.ContainsKey(month) || !dict_month_strke_symbolInfo_p[month].TryGetValue(strike, out optionSymbolInfo))
                                    {
                                        optionSymbolInfo = null;
                                    }
                                    SymbolInfo2DArrayViewItemModel putCell = new SymbolInfo2DArrayViewItemModel(optionSymbolInfo) { Strike = price };
                                    putMonth.ItemsSource.Add(putCell);
                                    decimal price_val_atm;
                                    // An exact match marks ATM type 1, and the upper strike of the
                                    // bracketing pair marks type 2. With ATM1 100, ATM2 105 and
                                    // strikes sorted numerically, the 100 row gets 1 and the 105
                                    // row gets 2, and the scroll target is the 100 row because it
                                    // comes first.
                                    if (dict_atm1_price.TryGetValue(month, out price_val_atm))
                                    {
                                        if (price_val_atm == price)
                                        {
                                            atmRowIndex = callMonth.ItemsSource.IndexOf(callCell);
                                            callCell.ATMType = 1;
                                            putCell.ATMType = 1;
                                        }
                                    }
                                    if (dict_atm2_price.TryGetValue(month, out price_val_atm))
                                    {
                                        if (price_val_atm == price)
                                        {
                                            if (atmRowIndex < 0)
                                            {
                                                atmRowIndex = callMonth.ItemsSource.IndexOf(callCell);
                                            }
                                            callCell.ATMType = 2;
                                            putCell.ATMType = 2;
                                        }
                                    }
                                }
                            }
                            if (atmRowIndex >= 0)
                            {
                                // Only the first month's ATM row drives the scroll position.
                                if (list_month.IndexOf(month) == 0)
                                {
                                    ScrollContent(atmRowIndex);
                                }
                            }
                        }
                        List<string> list_underlyingF = new List<string>();
                        foreach (string underlyingF in viewModel.dict_month_underlyingF.Values)
                        {
                            if (!list_underlyingF.Contains(underlyingF))
                            {
                                list_underlyingF.Add(underlyingF);
                            }
                        }
                        foreach (string underlyingF in list_underlyingF)
                        {
                            // Underlyings are subscribed once each, keyed by this view's hash
                            // code, so several months sharing one underlying cost one
                            // subscription.
                            QuoteService.SubSymbolEx(underlyingF, this.GetHashCode().ToString());
                        }
                        // Cleared on the UI thread after the grid and the subscriptions are done,
                        // which ends the loading state set in the handler.
                        viewModel.IsLoading = false;
                    }));
                } }).Start();
            }
            // The grid is hidden for list-style results and for this exchange; otherwise it is
            // shown while the worker fills it.
            if (selected_exchange == "OGS")
            {
                grid_option.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (result.StartsWith("TC.F"))
                {
                    grid_option.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid_option.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Runs the OK logic, so a double click on a list item sends it and closes the window.
        /// </summary>
        private void listBox_symbol_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OK_Button_Click(null, null);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            #region SyU For Multi-Sel
            {
                // In spread mode the month holding the first checked box wins: other months are
                // cleared and disabled, and in that month only the strike just clicked stays
                // checked, on both the call and put side.
                if (isSynU)
                {
                    CheckBox cbx = sender as CheckBox;
                    if (cbx.IsChecked == true)
                    {
                        string monthSelectedName = "";
                        // The clicked checkbox's Tag is its grid cell; its Strike is the parsed
                        // price, shared by the call and put cells of that row.
                        decimal strikePx = (cbx.Tag as SymbolInfo2DArrayViewItemModel).Strike;
                        foreach (Month2DArrayViewItemModel monthItem in viewModel.CallItemsSource)
                        {
                            foreach (SymbolInfo2DArrayViewItemModel symbolItem in monthItem.ItemsSource)
                            {
                                if (symbolItem.IsChecked)
                                {
                                    monthSelectedName = monthItem.Month;
                                    break;
                                }
                            }
                        }
                        if (String.IsNullOrEmpty(monthSelectedName))
                        {
                            foreach (Month2DArrayViewItemModel monthItem in viewModel.PutItemsSource)
                            {
                                foreach (SymbolInfo2DArrayViewItemModel symbolItem in monthItem.ItemsSource)
                                {
                                    if (symbolItem.IsChecked)
                                    {
                                        monthSelectedName = monthItem.Month;
                                        break;
                                    }
                                }
                            }
                        }

                        foreach (Month2DArrayViewItemModel monthItem in viewModel.CallItemsSource)
                        {
                            if (monthItem.Month != monthSelectedName)
                            {
                                foreach (SymbolInfo2DArrayViewItemModel symbolItem in monthItem.ItemsSource)
                                {
                                    symbolItem.IsChecked = false;
                                    symbolItem.IsEnabled = false;
                                }
                                continue;
                            }
                            foreach (SymbolInfo2DArrayViewItemModel symbolItem in monthItem.ItemsSource)
                            {
                                // Matching by parsed price means that a strike with the adjustment
                                // suffix and one without it that parse to the same price, such as
                                // 10 and 10 followed by a suffix letter, are both kept checked.
                                symbolItem.IsChecked = symbolItem.Strike == strikePx;
                            }
                        }
                        foreach (Month2DArrayViewItemModel monthItem in viewModel.PutItemsSource)
                        {
                            if (monthItem.Month != monthSelectedName)
                            {
                                foreach (SymbolInfo2DArrayViewItemModel symbolItem in monthItem.ItemsSource)
                                {
                                    symbolItem.IsChecked = false;
                                    symbolItem.IsEnabled = false;
                                }
                                continue;
                            }
                            foreach (SymbolInfo2DArrayViewItemModel symbolItem in monthItem.ItemsSource)
                            {
                                symbolItem.IsChecked = symbolItem.Strike == strikePx;
                            }
                        }
                    }
                    else
                    {
                        // Unchecking any box in spread mode resets the whole grid so a new month
                        // can be chosen.
                        foreach (Month2DArrayViewItemModel monthItem in viewModel.CallItemsSource)
                        {
                            foreach (SymbolInfo2DArrayViewItemModel symbolItem in monthItem.ItemsSource)
                            {
                                symbolItem.IsChecked = false;
                                symbolItem.IsEnabled = true;
                            }
                        }
                        foreach (Month2DArrayViewItemModel monthItem in viewModel.PutItemsSource)
                        {
                            foreach (SymbolInfo2DArrayViewItemModel symbolItem in monthItem.ItemsSource)
                            {
                                symbolItem.IsChecked = false;
                                symbolItem.IsEnabled = true;
                            }
                        }
                    }
                }
            }
            #endregion
            #region For Single selection
            // In single mode every other checked box is cleared, so OK sends at most one option.
            if (SelectMode == 0)
            {
                //遇到單一選取，找出其他已選取項目並取消。
                CheckBox chk = sender as CheckBox;
                if (chk.IsChecked == true)
                {
                    // Cells are compared by reference, so only the clicked cell keeps its check,
                    // whether it is on the call or the put side.
                    SymbolInfo2DArrayViewItemModel vo2 = chk.Tag as SymbolInfo2DArrayViewItemModel;
                    foreach (Month2DArrayViewItemModel monthItem in viewModel.CallItemsSource)
                    {
                        foreach (SymbolInfo2DArrayViewItemModel vo in monthItem.ItemsSource)
                        {
                            if (vo2 == vo)
                            {
                                continue;
                            }
                            if (vo.IsChecked == true)
                            {
                                vo.IsChecked = false;
                            }
                        }
                    }
                    foreach (Month2DArrayViewItemModel monthItem in viewModel.PutItemsSource)
                    {
                        foreach (SymbolInfo2DArrayViewItemModel vo in monthItem.ItemsSource)
                        {
                            if (vo2 == vo)
                            {
                                continue;
                            }
                            if (vo.IsChecked == true)
                            {
                                vo.IsChecked = false;
                            }
                        }
                    }
                }
            }
            #endregion
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Tag 0 is Replace, anything else Append.
            if ((sender as RadioButton).Tag.ToString() == "0")
            {
                AddType = 0;
            }
            else
            {
                AddType = 1;
            }
        }
        public void ScrollContent(int index)
        {
            if (index < 0)
            {
                return;
            }
            // Scrolls so the target row sits three rows below the top; rows are 25 units high to
            // match the cell templates, and targets in the top three rows need no scroll.
            int index_new = index - 3;
            if (index_new < 0)
            {
                return;
            }
            // Posted at ContextIdle so the scroll runs after the grid has been laid out. For
            // example, index 10 gives a target of 7 and an offset of 175.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                scrollViewer.ScrollToVerticalOffset(25 * index_new);
            }));
        }
    }
}
