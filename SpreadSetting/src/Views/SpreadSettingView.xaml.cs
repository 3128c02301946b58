/*
 * Lists the spread (combination) definitions stored as GUID-named sections of OrderSpread.ini,
 * keeps their quote subscriptions and GreeksService registration in step, and sends orders for
 * them. UpdateOrderSpread rebuilds viewModel.SpreadItems from the file on first load and on the
 * SpreadSetting_UpdateOrderSpread framework message, or loads a single GUID on an event-platform
 * message. The add, edit and delete paths write the file and broadcast that same message.
 * bUseSpreadEditor, read at first load, picks the grid, the buttons, the account lookup and the
 * order path: one SpreadOrderData in editor mode, or one OrderData per leg and account plus a
 * history record otherwise. In editor mode a timer refreshes each item's Status every five seconds
 * from the legs' trading hours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Domains;
using CommonServiceLocator;
using Predefine.Utilities;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Domains.Services.Order;
using System.Reflection;
using System.IO;
using Puzzle.Predefine.Enum.Services.Order;
using System.Text.RegularExpressions;
using Puzzle.Predefine.Enum;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Enum.Menu;
using SpreadSetting.ViewModels;
using System.Threading;
using System.Windows.Threading;

namespace SpreadSetting.Views
{
    public partial class SpreadSettingView : UserControl, IMasterWidget, IDisposable, IChannelObject, IWidget, IAddNewTabWidget
    {
        /// <summary>
        /// Set by SetMdiWindow and sent as the From field of the editor-tab requests built in
        /// btn_newSpread_Click2 and OpenEditor.
        /// </summary>
        private IMdiWindow mdiWindow;
        public IMdiWindow MdiWindow { get { return mdiWindow; } }
        /// <summary>
        /// Used both to subscribe this view to its own channel and to publish requests on the fixed
        /// SpreadSetting channel.
        /// </summary>
        public Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// Channel this view listens on. It stays Guid.Empty until SetChannelId runs, and
        /// UserControl_Loaded assigns one if it is still empty. OnEventPlatformMessage ignores any
        /// message whose Guid differs.
        /// </summary>
        public Guid channel = Guid.Empty;
        private readonly ICommonLogs commonLogs = SpreadSettingModule.CommonLogs;
        /// <summary>
        /// Platform currently subscribed to, kept so that SetChannelId and Dispose can unsubscribe
        /// the same handler from the same platform.
        /// </summary>
        private Puzzle.Interfaces.Infrastructure.IEventPlatform eventPlatform;
        public Puzzle.Predefine.Interfaces.Services.IGobalSetting m_gobalSetting;
        /// <summary>
        /// Taken from the DataContext in the constructor; it owns SpreadItems, the quote
        /// subscriptions and GreeksService.
        /// </summary>
        private SpreadSettingViewModel viewModel;
        /// <summary>
        /// A single ListCollectionView over viewModel.SpreadItems. It is bound on first load to
        /// whichever grid the mode shows; the Loaded handler clears its sort descriptions when no
        /// saved row order exists.
        /// </summary>
        private ListCollectionView view;
        /// <summary>
        /// Guards the one-time setup in UserControl_Loaded, because WPF raises Loaded again
        /// whenever the control is re-attached to a visual tree.
        /// </summary>
        private bool isFirstLoaded = true;
        /// <summary>
        /// Selects editor mode over the non-editor grid. Layout is decided from it only at first
        /// Loaded, but loading, ordering and account lookup read it on every call, so it should
        /// hold its final value before the control is loaded.
        /// </summary>
        public bool bUseSpreadEditor = false;
        public NewSpreadSettingView newSpreadSettingView;
        /// <summary>
        /// Row selected in dataGrid_spread, or null when none is selected. The toolbar edit and
        /// delete buttons and double-click act on it.
        /// </summary>
        private SpreadItem temp_item;
        /// <summary>
        /// Created lazily by StartCheckTradableTime. Its callback runs on a thread-pool thread, not
        /// on the UI thread.
        /// </summary>
        private System.Threading.Timer timer;

        /// <summary>
        /// Transaction id that QueryPosition passes to QuerySpreadPosition; UserControl_Loaded sets
        /// it to this instance's hash code.
        /// </summary>
        public string m_txid = "";
        /// <summary>
        /// Wires the view model to this view, points Common's file paths at the entry assembly's
        /// folder and registers for the reload message. Common.file and Common.file_account name
        /// the same OrderSpread.ini, so spread sections and the ACCOUNT section share one file.
        /// </summary>
        public SpreadSettingView(IEventPlatformFactory eventPlatformFactory, Puzzle.Predefine.Interfaces.Services.IGobalSetting gobalSetting)
        {
            this.InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.m_gobalSetting = gobalSetting;
            // Relies on InitializeComponent having set a SpreadSettingViewModel as DataContext;
            // otherwise viewModel is null and the next line throws.
            viewModel = this.DataContext as SpreadSettingViewModel;
            viewModel.view = this;
            viewModel.SetServiceEvents();
            // Wraps the same collection the view model fills, so adds, removes and moves on
            // SpreadItems appear in whichever grid is bound to this view.
            view = new ListCollectionView(viewModel.SpreadItems);

            FileInfo file = new FileInfo(Assembly.GetEntryAssembly().Location);
            Common.file = file.Directory.FullName + @"\OrderSpread.ini";
            Common.file_account = file.Directory.FullName + @"\OrderSpread.ini";
            Common.file_history = file.Directory.FullName + @"\OrderStrategyHistory.ini";
            // Every column drag rewrites the saved column order. UserControl_Loaded detaches this
            // handler while restoring, so the restore itself does not save.
            dataGrid.ColumnDisplayIndexChanged += DataGrid_ColumnDisplayIndexChanged;

            // Subscribes to the group name that OnFrameworkMessageEx answers; the add, edit and
            // delete paths send this same group.
            Func.RegisterMessage(this, "SpreadSetting_UpdateOrderSpread");
            // The strategy setting panel is shown when the global value is "1", and a missing
            // value also counts as "1".
            if (Func.GetAppGlobalPermanentData("EnableSpreadStrategySetting","1") == "1")
            {
                viewBox_StrategySetting.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Answers the framework broadcast with a full reload (UpdateOrderSpread with no GUID).
        /// UpdateOrderSpread already restarts the timer in editor mode, so the extra
        /// StartCheckTradableTime only resets its 500 ms first tick again.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "SpreadSetting_UpdateOrderSpread")
            {
                UpdateOrderSpread();
                if (bUseSpreadEditor)
                {
                    StartCheckTradableTime();
                }
            }
        }

        /// <summary>
        /// Fires for each DisplayIndex change, so one drag that shifts several columns can save
        /// several times; the last save holds the final order.
        /// </summary>
        private void DataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// Stores each text or template column's current DisplayIndex as a comma list under
        /// [SpreadSetting] ColumnIndex in UserSetting.ini, in Columns order. Example: three columns
        /// where the first was dragged to the end give "2,0,1". RestoreColumnSetting reads the same
        /// list back. Errors go to the system log and are not thrown.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> list = new List<int>();
                foreach (var col in dataGrid.Columns)
                {
                    // Columns of any other type add no entry, so the list covers only text and
                    // template columns.
                    DataGridTextColumn column = col as DataGridTextColumn;
                    if (column != null)
                    {
                        list.Add(column.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn columnT = col as DataGridTemplateColumn;
                        if (columnT != null)
                        {
                            list.Add(columnT.DisplayIndex);
                        }
                    }
                }

                // Column order lives in UserSetting.ini under the app root, next to the GuidOrder
                // key, not in OrderSpread.ini.
                string strIniPath = Prop.AppRootPath + "UserSetting.ini";
                Util.WriteString("SpreadSetting", "ColumnIndex", string.Join<int>(",", list), strIniPath, "utf-8");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tears down in the reverse of setup: message registration, then quote subscriptions, then
        /// view-model service events, the tradable-time timer and finally the event-platform
        /// subscription. UnSubSymbols runs on a background thread and skips the work when the list
        /// is empty.
        /// </summary>
        public void Dispose()
        {
            Func.UnRegisterAllMessage(this);
            UnSubSymbols();
            viewModel.UnSetServiceEvents();
            if (timer != null)
            {
                timer.Dispose();
            }
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        public Guid GetChannelId() { return this.channel; }

        /// <summary>
        /// Moves the subscription to a new channel. The old handler is removed first, so that
        /// messages are not received from two platforms at once.
        /// </summary>
        public void SetChannelId(Guid channel)
        {
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            this.channel = channel;
            eventPlatform = eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        /// <summary>
        /// Takes no tab parameter; opening a specific spread goes through OpenEditor and
        /// OnEventPlatformMessage.
        /// </summary>
        public void SetNewTabParameter(IMdiWindow mdiWindow, Object parameter)
        {

        }

        /// <summary>
        /// No per-widget setting is saved or restored: GetSettingString always returns an empty
        /// string and SetSettingString ignores its input.
        /// </summary>
        string IMasterWidget.GetSettingString()
        {
            return "";
        }

        void IMasterWidget.SetSettingString(string setting)
        {
            
        }

        /// <summary>
        /// Editor-mode add button. It asks, through the fixed SpreadSetting channel, for a topmost
        /// SpreadEditor tab without a Param; OpenEditor sends the same request but adds the
        /// spread's GUID as Param.
        /// </summary>
        private void btn_newSpread_Click2(object sender, RoutedEventArgs e)
        {
            OpenAddNewTabWidgetEventPlatformArgs newTabArgs = new OpenAddNewTabWidgetEventPlatformArgs(this, this.channel);
            newTabArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SpreadSetting);
            newTabArgs.Args = MenuGroupItems.SpreadEditor;
            newTabArgs.IsTopmost = true;
            newTabArgs.From = this.mdiWindow;
            this.eventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SpreadSetting).Publish(newTabArgs);
        }

        /// <summary>
        /// Non-editor add button. It collects legs from the modal SettingWindowView, saves a new
        /// spread, registers it with GreeksService and with quotes, then tells other views to
        /// reload.
        /// </summary>
        private void btn_newSpread_Click(object sender, RoutedEventArgs e)
        {
            SettingWindowView dlg = new SettingWindowView("");
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();

            // DialogResult is a nullable bool, so only an explicit true (OK) continues; closing
            // the dialog leaves it false or null.
            if (dlg.DialogResult.HasValue && dlg.DialogResult.Value)
            {
                List<string> list_symbol = new List<string>();
                List<int> list_qty = new List<int>();
                List<string> list_symbolname = new List<string>();
                foreach (var item in dlg.viewModel.symbolItems)
                {
                    list_symbol.Add(item.Symbol);
                    list_qty.Add(item.Qty);
                }

                // A spread needs at least two legs. With fewer, the dialog result is dropped
                // without saving anything.
                if (list_symbol.Count >= 2)
                {
                    // Base64 of the 16 GUID bytes is 24 characters ending in "==". Removing '/',
                    // '+' and '=' leaves at most 22 letters and digits, which become the spread's
                    // Guid and its section name when the file is read back.
                    string strGuid = Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", "");
                    // A new spread starts with SetQty 1, PriceType 0, sliced "0" and
                    // PositionEffect 1. Symbols and quantities are comma-joined in the same order,
                    // so entry i of each list describes one leg.
                    SpreadItem item = new SpreadItem(viewModel, strGuid, dlg.viewModel.SpreadSymbol, dlg.viewModel.SpreadName, string.Join(",", list_symbol), string.Join<int>(",", list_qty), 1, 0, "0",1);
                    // Saved here once without a formula; EditSpread saves the item again after it
                    // fills item.Formula.
                    Common.SaveSpread(item);

                    ObservableCollection<SpreadDetailItem> spreadDetailItem = new ObservableCollection<SpreadDetailItem>();

                    // An empty symbol gets no detail row but keeps its place in list_symbol, so a
                    // detail row's index can differ from its leg index.
                    for (int i = 0; i < list_symbol.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(list_symbol[i]))
                        {
                            SpreadDetailItem detailItem = new SpreadDetailItem
                            {
                                ProductShowName = Util.GetProductShowName2(list_symbol[i]),
                                SymbolName = Util.GetSymbolName(list_symbol[i]),
                                Price = GetPrice(list_symbol[i]),
                                Qty = list_qty[i].ToString()
                            };
                            spreadDetailItem.Add(detailItem);
                        }
                    }
                    item.spreadDetailItem = spreadDetailItem;
                    viewModel.SpreadItems.Add(item);

                    // Builds the leg formula, saves it and replaces the spread in GreeksService.
                    // An empty symbol in a leg makes EditSpread return before any of that happens.
                    EditSpread(item, dlg.viewModel.SpreadSymbol, dlg.viewModel.SpreadName, list_symbol, list_qty,"");

                    // Drops any existing subscription for the item before subscribing it.
                    viewModel.UnSubSpreadSymbol(item);
                    viewModel.SubSpreadSymbol(item);

                    // Func.SendMessage goes to handlers registered through Func.RegisterMessage
                    // for this group, such as OnFrameworkMessageEx. The QuoteService topic
                    // publishes the same name.
                    Func.SendMessage(this, Define.MessageType.Command, null, "SpreadSetting_UpdateOrderSpread");
                    SpreadSettingModule.QuoteService.TopicPublish("SpreadSetting_UpdateOrderSpread", 0, "");
                }
            }
        }

        /// <summary>
        /// Turns a leg list into a Puzzle SpreadSetting for GreeksService. Legs 0–4 map to A–E;
        /// each gets its symbol, its absolute quantity as multiplier, and side 2 when the quantity
        /// is zero or negative. Legs past the fifth are ignored, and list_qty must be at least as
        /// long as list_symbol. An empty symbol at any handled position returns before saving or
        /// touching GreeksService. The formula defaults to a signed sum of Price*Multiplier terms,
        /// and a non-empty Formula argument replaces it.
        /// </summary>
        public void EditSpread(SpreadItem spreadItem, string spread_symbol, string spread_name, List<string> list_symbol, List<int> list_qty, string Formula = "")
        {
            if (list_symbol.Count < 0) { return; }
            Puzzle.Predefine.Interfaces.SpreadSetting spreadSetting = new Puzzle.Predefine.Interfaces.SpreadSetting();
            spreadSetting.Symbol = spread_symbol;
            spreadSetting.SymbolName = spread_name;
            string strFormula = "";
            // Leg letters. Each one is used in the formula text and also as the suffix of the
            // SpreadSetting properties its case fills.
            string[] arySymbol = { "A", "B", "C", "D", "E" };
            List<string> list_alpha = new List<string>();
            foreach (string s in arySymbol)
            {
                list_alpha.Add(string.Format("{0}", s));
            }

            for (int i = 0; i < list_symbol.Count; i++)
            {
                string symbol = list_symbol[i];
                int qty = list_qty[i];
                switch (i)
                {
                    // Every case follows one pattern. A positive quantity adds " + " only when a
                    // term already exists, so the first positive leg gets no leading sign; zero or
                    // negative adds " - " and sets the side to 2. Example: quantities 1 and -2
                    // build "(A.Price * A.Multiplier) - (B.Price * B.Multiplier)".
                    case 0:
                        if (string.IsNullOrEmpty(symbol)) { return; }
                        //商品1
                        spreadSetting.SymbolA = symbol;
                        spreadSetting.MultiplierA = Math.Abs(qty);
                        string sFormulaA = string.Format("({0}.Price * {0}.Multiplier)", list_alpha[0]);
                        if (qty > 0)
                        {
                            if (!string.IsNullOrEmpty(strFormula))
                            {
                                sFormulaA = " + " + sFormulaA;
                            }
                        }
                        else
                        {
                            sFormulaA = " - " + sFormulaA;
                            spreadSetting.SideA = 2;
                        }
                        strFormula += sFormulaA;
                        commonLogs.Debug(this, "[EditSpread] SymbolA=" + spreadSetting.SymbolA);
                        commonLogs.Debug(this, "[EditSpread] MultiplierA=" + spreadSetting.MultiplierA.ToString());
                        commonLogs.Debug(this, "[EditSpread] SideA=" + spreadSetting.SideA.ToString());
                        break;
                    // Same rule as leg A, applied to leg B and the B properties.
                    case 1:
                        if (string.IsNullOrEmpty(symbol)) { return; }
                        //商品2
                        spreadSetting.SymbolB = symbol;
                        spreadSetting.MultiplierB = Math.Abs(qty);
                        string sFormulaB = string.Format("({0}.Price * {0}.Multiplier)", list_alpha[1]);
                        if (qty > 0)
                        {
                            if (!string.IsNullOrEmpty(strFormula))
                            {
                                sFormulaB = " + " + sFormulaB;
                            }
                        }
                        else
                        {
                            sFormulaB = " - " + sFormulaB;
                            spreadSetting.SideB = 2;
                        }
                        strFormula += sFormulaB;
                        commonLogs.Debug(this, "[EditSpread] SymbolB=" + spreadSetting.SymbolB);
                        commonLogs.Debug(this, "[EditSpread] MultiplierB=" + spreadSetting.MultiplierB.ToString());
                        commonLogs.Debug(this, "[EditSpread] SideB=" + spreadSetting.SideB.ToString());
                        break;
                    // Same rule, applied to leg C.
                    case 2:
                        if (string.IsNullOrEmpty(symbol)) { return; }
                        //商品3
                        spreadSetting.SymbolC = symbol;
                        spreadSetting.MultiplierC = Math.Abs(qty);
                        string sFormulaC = string.Format("({0}.Price * {0}.Multiplier)", list_alpha[2]);
                        if (qty > 0)
                        {
                            if (!string.IsNullOrEmpty(strFormula))
                            {
                                sFormulaC = " + " + sFormulaC;
                            }
                        }
                        else
                        {
                            sFormulaC = " - " + sFormulaC;
                            spreadSetting.SideC = 2;
                        }
                        strFormula += sFormulaC;
                        commonLogs.Debug(this, "[EditSpread] SymbolC=" + spreadSetting.SymbolC);
                        commonLogs.Debug(this, "[EditSpread] MultiplierC=" + spreadSetting.MultiplierC.ToString());
                        commonLogs.Debug(this, "[EditSpread] SideC=" + spreadSetting.SideC.ToString());
                        break;
                    // Same rule, applied to leg D.
                    case 3:
                        if (string.IsNullOrEmpty(symbol)) { return; }
                        //商品4
                        spreadSetting.SymbolD = symbol;
                        spreadSetting.MultiplierD = Math.Abs(qty);
                        string sFormulaD = string.Format("({0}.Price * {0}.Multiplier)", list_alpha[3]);
                        if (qty > 0)
                        {
                            if (!string.IsNullOrEmpty(strFormula))
                            {
                                sFormulaD = " + " + sFormulaD;
                            }
                        }
                        else
                        {
                            sFormulaD = " - " + sFormulaD;
                            spreadSetting.SideD = 2;
                        }
                        strFormula += sFormulaD;
                        commonLogs.Debug(this, "[EditSpread] SymbolD=" + spreadSetting.SymbolD);
                        commonLogs.Debug(this, "[EditSpread] MultiplierD=" + spreadSetting.MultiplierD.ToString());
                        commonLogs.Debug(this, "[EditSpread] SideD=" + spreadSetting.SideD.ToString());
                        break;
                    // Same rule, applied to leg E; a sixth leg or later falls to default and is
                    // skipped.
                    case 4:
                        if (string.IsNullOrEmpty(symbol)) { return; }
                        //商品5
                        spreadSetting.SymbolE = symbol;
                        spreadSetting.MultiplierE = Math.Abs(qty);
                        string sFormulaE = string.Format("({0}.Price * {0}.Multiplier)", list_alpha[4]);
                        if (qty > 0)
                        {
                            if (!string.IsNullOrEmpty(strFormula))
                            {
                                sFormulaE = " + " + sFormulaE;
                            }
                        }
                        else
                        {
                            sFormulaE = " - " + sFormulaE;
                            spreadSetting.SideE = 2;
                        }
                        strFormula += sFormulaE;
                        commonLogs.Debug(this, "[EditSpread] SymbolE=" + spreadSetting.SymbolE);
                        commonLogs.Debug(this, "[EditSpread] MultiplierE=" + spreadSetting.MultiplierE.ToString());
                        commonLogs.Debug(this, "[EditSpread] SideE=" + spreadSetting.SideE.ToString());
                        break;
                    default:
                        break;
                }
            }
            //組合 Quote
            spreadSetting.CalBidAsk = 1;

            //是否儲存 Server 端
            spreadSetting.Storage = 1;

            //策略設定

            if (!string.IsNullOrEmpty(Formula)) {
                // A caller-supplied formula is stored exactly as given. The built one has all
                // spaces removed, so the example above becomes
                // "(A.Price*A.Multiplier)-(B.Price*B.Multiplier)". When the first leg is negative,
                // the formula starts with "-".
                spreadSetting.Formula = Formula;
            } else {
                spreadSetting.Formula = strFormula.Replace(" ", "");
            }
            // The item keeps the same formula string that GreeksService receives, and
            // Common.SaveSpread then writes the item again with it.
            spreadItem.Formula = spreadSetting.Formula;

            Common.SaveSpread(spreadItem);

            commonLogs.Debug(this, "[EditSpread] CalBidAsk=" + spreadSetting.CalBidAsk.ToString());
            commonLogs.Debug(this, "[EditSpread] Order=" + spreadSetting.Order.ToString());
            commonLogs.Debug(this, "[EditSpread] Storage=" + spreadSetting.Storage.ToString());
            commonLogs.Debug(this, "[EditSpread] Formula=" + spreadSetting.Formula);
            

            // Any registration under spread_symbol is removed first, then the new setting is
            // passed to GreeksService.EditSpread.
            viewModel.GreeksService.RemoveSpread(spread_symbol);
            viewModel.GreeksService.EditSpread(spreadSetting);
        }

        /// <summary>
        /// Reacts only to NewSpreadSetting messages on this view's channel. These must be
        /// AddNewTabEventPlatformArgs whose Args text is a JSON object carrying SpreadGuid. That
        /// one section is then loaded and appended to the list, and any failure is logged.
        /// </summary>
        private void OnEventPlatformMessage(Object obj)
        {
            try
            {
                EventPlatformArgs eventArgs = obj as EventPlatformArgs;
                if (eventArgs != null && eventArgs.Guid == this.channel)
                {
                    if (eventArgs.EventPlatformChannel == EventPlatformChannelEnum.NewSpreadSetting)
                    {
                        AddNewTabEventPlatformArgs newTabArgs = eventArgs as AddNewTabEventPlatformArgs;
                        if (newTabArgs != null)
                        {
                            // If Args is not a JSON object, param is null and the indexer below
                            // throws; the catch logs it.
                            JObject param = JsonConvert.DeserializeObject(newTabArgs.Args.ToString()) as JObject;
                            if (param["SpreadGuid"] != null)
                            {
                                string strSpreadGuid = param["SpreadGuid"].ToString();
                                UpdateOrderSpread(strSpreadGuid);
                                if (bUseSpreadEditor)
                                {
                                    StartCheckTradableTime();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Loads spreads from OrderSpread.ini into viewModel.SpreadItems. With a GUID it reads that
        /// section and appends one SpreadItem. Without one, it unsubscribes and clears the list,
        /// then calls itself for every section except ACCOUNT. Each recursive call has its own
        /// try/catch, so one bad section does not stop the others. Nothing is loaded when the file
        /// is missing, but editor mode still restarts the timer.
        /// </summary>
        private void UpdateOrderSpread(string SpreadGuid="")
        {
            try
            {
                if (File.Exists(Common.file))
                {
                    if (!string.IsNullOrEmpty(SpreadGuid))
                    {
                        string strGuid = SpreadGuid;
                        // Keys are matched by exact, case-sensitive name, and unknown keys are
                        // skipped. A null result means nothing is added for this GUID.
                        string[] keys = Util.ReadKeys(strGuid, Common.file);
                        if (keys != null)
                        {
                            string Name = "";
                            string SpreadSymbol = "";
                            string symbol = "";
                            string qty = "";
                            string setqty = "";
                            string pricetype = "";
                            string sliced = "";
                            string DisplayFormula = "";
                            string account = "";
                            string PositionEffect = "";
                            // Integer settings start at -1, so a missing key stays -1. A key that
                            // is present but not a number becomes 0, because int.TryParse writes 0
                            // when it fails.
                            int Digit = -1;
                            int FirstOrderTypeIndex = -1;
                            int NotFirstOrderTypeIndex = -1;
                            int Active = -1;
                            int ChaseTick = -1;
                            foreach (string key in keys)
                            {
                                if (key == "Name")
                                {
                                    Name = Util.ReadString(strGuid, key, "", Common.file);
                                }
                                else if (key == "SpreadSymbol")
                                {
                                    SpreadSymbol = Util.ReadString(strGuid, key, "", Common.file);
                                }
                                else if (key == "Symbol")
                                {
                                    symbol = Util.ReadString(strGuid, key, "", Common.file);
                                }
                                else if (key == "Qty")
                                {
                                    qty = Util.ReadString(strGuid, key, "", Common.file);
                                }
                                else if (key == "SetQty")
                                {
                                    setqty = Util.ReadString(strGuid, key, "", Common.file);
                                }
                                else if (key == "PriceType")
                                {
                                    pricetype = Util.ReadString(strGuid, key, "", Common.file);
                                }
                                else if (key == "Sliced")
                                {
                                    sliced = Util.ReadString(strGuid, key, "", Common.file);
                                }
                                else if (key == "DisplayFormula")
                                {
                                    DisplayFormula = Util.ReadString(strGuid, key, "", Common.file);
                                }
                                else if (key == "Account")
                                {
                                    // Account is read only in editor mode, where it fills the
                                    // Accounts column. Non-editor mode resolves accounts per
                                    // exchange in GetAccount.
                                    if (bUseSpreadEditor)
                                    {
                                        account = Util.ReadString(strGuid, key, "", Common.file);
                                    }
                                }
                                else if (key == "FirstContractOrderTypeIndex")
                                {
                                    int.TryParse(Util.ReadString(strGuid, key, "", Common.file), out FirstOrderTypeIndex);
                                }
                                else if (key == "NotFirstContractOrderTypeIndex")
                                {
                                    int.TryParse(Util.ReadString(strGuid, key, "", Common.file), out NotFirstOrderTypeIndex);
                                }
                                else if (key == "Active")
                                {
                                    int.TryParse(Util.ReadString(strGuid, key, "", Common.file), out Active);
                                }
                                else if (key == "ChaseTick")
                                {
                                    int.TryParse(Util.ReadString(strGuid, key, "", Common.file), out ChaseTick);
                                }
                                else if (key == "PositionEffect")
                                {
                                    PositionEffect = Util.ReadString(strGuid, key, "", Common.file);
                                }
                                else if (key == "Digit")
                                {

                                    int.TryParse(Util.ReadString(strGuid, key, "", Common.file), out Digit);
                                }
                            }
                            // A section needs Name, Symbol and Qty to become a row; a section
                            // missing any of them is skipped without a message.
                            if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(symbol) && !string.IsNullOrEmpty(qty))
                            {
                                // SetQty falls back to 1 when missing or not a number, PriceType
                                // to 0, and PositionEffect to 1.
                                int iSetQty = 1;
                                if (!int.TryParse(setqty, out iSetQty))
                                {
                                    iSetQty = 1;
                                }
                                int iPriceType = 0;
                                int.TryParse(pricetype, out iPriceType);

                                int iPositionEffect = 0;
                                if (!int.TryParse(PositionEffect, out iPositionEffect))
                                {
                                    iPositionEffect = 1;
                                }

                                SpreadItem item = new SpreadItem(viewModel, strGuid, SpreadSymbol, Name, symbol, qty, iSetQty, iPriceType, sliced, iPositionEffect);
                                item.Formula = DisplayFormula;
                                item.FirstContractOrderTypeIndex = FirstOrderTypeIndex;
                                item.NotFirstContractOrderTypeIndex = NotFirstOrderTypeIndex;
                                item.Active = Active;
                                item.ChaseTick = ChaseTick;
                                item.Digit = Digit;
                                // Symbol and Qty are parallel comma lists with one entry per leg,
                                // for example Symbol "S1,S2" with Qty "1,-1".
                                string[] symbols = symbol.Split(new char[] { ',' });
                                string[] qtys = qty.Split(new char[] { ',' });

                                // Editor mode shows legs and accounts as multi-line text and fills
                                // list_symbol for the tradable-time check. Non-editor mode builds
                                // detail rows instead.
                                if (bUseSpreadEditor)
                                {
                                    item.list_symbol.Clear();

                                    string tmp_SymbolNames = "";
                                    for (int j = 0; j < symbols.Length; j++)
                                    {
                                        if (tmp_SymbolNames.Length > 0)
                                        {
                                            tmp_SymbolNames += Environment.NewLine;
                                        }
                                        tmp_SymbolNames += Util.GetSymbolName(symbols[j]);
                                        item.list_symbol.Add(symbols[j]);
                                    }

                                    // Each account entry drops everything up to and including its
                                    // first '-', so "B1-ACC9" shows as "ACC9". Entries without a
                                    // '-' show unchanged, and each entry sits on its own line.
                                    string[] accounts = account.Split(new char[] { ',' });
                                    string tmp_Accounts = "";
                                    for (int j = 0; j < accounts.Length; j++)
                                    {
                                        if (tmp_Accounts.Length > 0)
                                        {
                                            tmp_Accounts += Environment.NewLine;
                                        }
                                        if (accounts[j].Contains("-"))
                                        {
                                            int indexDash = accounts[j].IndexOf('-');
                                            tmp_Accounts += accounts[j].Substring(accounts[j].IndexOf('-') + 1, accounts[j].Length - indexDash-1);
                                        }
                                        else
                                        {
                                            tmp_Accounts += accounts[j];
                                        }
                                    }

                                    item.SymbolNames = tmp_SymbolNames;
                                    item.Accounts = tmp_Accounts;
                                }
                                else
                                {
                                    ObservableCollection<SpreadDetailItem> spreadDetailItem = new ObservableCollection<SpreadDetailItem>();
                                    // qtys[s] assumes Qty has at least as many entries as Symbol.
                                    // A shorter list throws, and the item is not added.
                                    for (int s = 0; s < symbols.Length; s++)
                                    {
                                        if (!string.IsNullOrEmpty(symbols[s]))
                                        {
                                            SpreadDetailItem detailItem = new SpreadDetailItem
                                            {
                                                ProductShowName = Util.GetProductShowName2(symbols[s]),
                                                SymbolName = Util.GetSymbolName(symbols[s]),
                                                Price = GetPrice(symbols[s]),
                                                Qty = qtys[s]
                                            };
                                            spreadDetailItem.Add(detailItem);
                                        }
                                    }
                                    item.spreadDetailItem = spreadDetailItem;
                                }

                                // int.Parse throws on a quantity that is not a number; that skips
                                // the Add below and lands in the outer catch.
                                List<string> list_symbol = symbol.Split(new char[] { ',' }).ToList();
                                List<int> list_qty = new List<int>();
                                foreach (string s in qty.Split(new char[] { ',' }))
                                {
                                    int q = int.Parse(s);
                                    list_qty.Add(q);
                                }
                                viewModel.SpreadItems.Add(item);
                                // Subscription is queued at ContextIdle, which runs after
                                // rendering, so the new row is drawn first. The queued code drops
                                // any old subscription for the item, then SubSymbols subscribes on
                                // a new thread.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                    new ThreadStart(() =>
                                    {
                                        viewModel.UnSubSpreadSymbol(item);
                                        SubSymbols(item);
                                    }
                                ));
                            }
                        }
                    }
                    else
                    {
                        // Full reload: unsubscribe everything (on a background thread, skipped
                        // when the list is empty) and empty the list before every section is read
                        // again.
                        UnSubSymbols();
                        viewModel.SpreadItems.Clear();

                        // Queued at ContextIdle, after the rows below have been added, to reset
                        // the dataGrid_spread column widths. Each column is set to the matching
                        // dataGrid column's current width and then back to Auto, which makes the
                        // auto-sized column measure its content again. Errors in this step are
                        // ignored.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                new ThreadStart(() =>
                                {
                                    try
                                    {
                                        for(int i = 0; i < dataGrid_spread.Columns.Count; i++)
                                        {
                                            dataGrid_spread.Columns[i].Width = new DataGridLength(dataGrid.Columns[i].ActualWidth);
                                            dataGrid_spread.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                        }

                                    }
                                    catch
                                    {

                                    }

                                }
                            ));

                        // ACCOUNT holds the exchange-level accounts that GetAccount reads, not a
                        // spread, so it is skipped; every other section name is treated as a
                        // spread GUID.
                        string[] sections = Util.ReadSections(Common.file);
                        if (sections != null)
                        {
                            foreach (string section in sections)
                            {
                                if (section != "ACCOUNT")
                                {
                                    UpdateOrderSpread(section);
                                }
                            }
                        }
                    }
                }
                // Each call restarts the timer's 500 ms first tick, including every per-section
                // call made during a full reload.
                if (bUseSpreadEditor)
                {
                    StartCheckTradableTime();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Builds the strike text shown for an option leg. A symbol that does not start with
        /// "TC.O", or any failure, gives "". The strike is the last dot-separated token, or tokens
        /// 6 and 7 joined with a dot when there are more than seven tokens: "TC.O.A.B.C.D.2.5"
        /// gives 2.5. SetPRIADJ from the instrument info is appended to the result.
        /// </summary>
        private string GetPrice(string symbol)
        {
            try
            {
                if (symbol.StartsWith("TC.O"))
                {
                    string[] tokens = symbol.Split(new char[] { '.' });
                    decimal strike = decimal.Parse(tokens[tokens.Length - 1]);
                    if (tokens.Length > 7)
                    {
                        strike = decimal.Parse(tokens[6] + "." + tokens[7]);
                    }

                    string setprackj = Util.GetInstrumentInfo(symbol).SetPRIADJ;

                    // For symbols containing SSE or SZSE, the strike is padded to the number of
                    // decimals in the underlying's TickSize: "0.001" gives 3, so 2.5 prints as
                    // "2.500". A TickSize with no '.' after its first character gives 0 decimals.
                    // For other exchanges digit becomes -1, and decimal.ToString prints the strike
                    // as parsed.
                    int digit = 0;
                    string Denominator = Util.GetInstrumentInfo(Util.GetSingleInstrumentInfo("Underlying", symbol)).TickSize;
                    if (Denominator.IndexOf('.') > 0)
                    {
                        Denominator = Denominator.Substring(Denominator.IndexOf('.') + 1);
                        digit = Denominator.Length;
                    }

                    if (!symbol.Contains("SSE") && !symbol.Contains("SZSE"))
                    {
                        digit = -1;
                    }

                    string strStrikePrice = strike.ToString() + setprackj;
                    if (digit != -1)
                    {
                        strStrikePrice = string.Format("{0:F" + digit.ToString() + "}", strike) + setprackj;
                    }

                    return strStrikePrice;
                }
            }
            catch (Exception)
            {

            }
            return "";
        }

        /// <summary>
        /// Subscribes on a new thread so that the UI thread is not held. A null item is passed to
        /// the view model as is.
        /// </summary>
        private void SubSymbols(SpreadItem item = null)
        {
            Thread t = new Thread(new ThreadStart(() => {
                
                viewModel.SubSpreadSymbol(item);
            }));
            t.Start();
        }
        /// <summary>
        /// Returns early when the list is already empty, so Dispose or a reload on an empty view
        /// starts no thread.
        /// </summary>
        private void UnSubSymbols(SpreadItem item = null)
        {
            if (viewModel.SpreadItems.Count == 0) { return; }
            Thread t = new Thread(new ThreadStart(() => {
                viewModel.UnSubSpreadSymbol(item);
            }));
            t.Start();
        }

        /// <summary>
        /// Opens the strategy order window (StrategyOrder) for this row, passing its GUID as {"StrategyGuid": ...}.
        /// </summary>
        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                SpreadItem item = btn.Tag as SpreadItem;
                if (item != null)
                {
                    // Published on the fixed SpreadSetting channel with an empty Guid, not on this
                    // view's channel, and with AddNewWindow false.
                    OpenWidgetEventPlatformArgs newWidgetArgs = new OpenWidgetEventPlatformArgs(this, Guid.Empty);

                    JObject jsonObject = new JObject();
                    jsonObject["StrategyGuid"] = item.Guid;
                    newWidgetArgs.Param = jsonObject.ToString(Formatting.None);
                    newWidgetArgs.Args = MenuGroupItems.Group_OrderSubmit;
                    newWidgetArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SpreadSetting);
                    newWidgetArgs.AddNewWindow = false;
                    this.eventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SpreadSetting).Publish(newWidgetArgs);
                }
            }
        }

        /// <summary>
        /// Runs its setup once. It picks a channel if none was set, lays out the grid and buttons
        /// for the current mode, and loads spreads. It then restores the row order and the column
        /// order.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // m_txid is also the transaction id that QueryPosition sends a few lines below.
            m_txid = this.GetHashCode().ToString();
            if (this.channel == Guid.Empty)
            {
                // The result of TryGetChannel replaces Guid.Empty through SetChannelId, which also
                // subscribes the handler.
                this.SetChannelId(this.TryGetChannel());
            }

            if (isFirstLoaded)
            {
                if (bUseSpreadEditor)
                {
                    // Both modes bind the same ListCollectionView; only one grid and its button
                    // set are visible.
                    dataGrid_spread.ItemsSource = view;
                    dataGrid_spread.Visibility = Visibility.Visible;
                    dataGrid.Visibility = Visibility.Collapsed;
                    btn_account.Visibility = Visibility.Collapsed;
                    viewModel.VisibilityDetailAccount = Visibility.Visible;
                    btn_newSpread.Visibility = Visibility.Collapsed;
                    btn_newSpread2.Visibility = Visibility.Visible;
                    btn_slicedSetting.Visibility = Visibility.Collapsed;
                    btn_delete.Visibility = Visibility.Visible;
                }
                else
                {
                    dataGrid.ItemsSource = view;
                    dataGrid.Visibility = Visibility.Visible;
                    dataGrid_spread.Visibility = Visibility.Collapsed;
                    btn_account.Visibility = Visibility.Visible;
                    viewModel.VisibilityDetailAccount = Visibility.Collapsed;
                    btn_newSpread.Visibility = Visibility.Visible;
                    btn_newSpread2.Visibility = Visibility.Collapsed;
                    btn_slicedSetting.Visibility = Visibility.Visible;
                    btn_delete.Visibility = Visibility.Collapsed;
                }

                isFirstLoaded = false;
                // Loads before QueryPosition, so the HashSet there sees every spread symbol,
                // because rows are added synchronously while their subscriptions are deferred.
                UpdateOrderSpread();


                if (bUseSpreadEditor)
                {
                    StartCheckTradableTime();
                    QueryPosition();
                }

                // At ContextIdle, after the rows are on screen, the saved GUID order is applied.
                // With no saved order the view's sort descriptions are cleared inside
                // DeferRefresh, so the view refreshes only once.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                    new ThreadStart(() =>
                    {
                        try
                        {
                            if (!ReadGuidOrder())
                            {
                                if (view != null)
                                {
                                    using (view.DeferRefresh())
                                    {
                                        view.SortDescriptions.Clear();
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            commonLogs.Error(this, ex);
                        }
                        
                    }
                ));
                viewModel.OnAccountUpdate();

                if (!bUseSpreadEditor)
                {
                    // Column 3 and the sliced button follow the global sliced-order switch, which
                    // defaults to off. SendOrder checks the same switch before it adds sliced
                    // fields.
                    if (Func.GetAppGlobalPermanentData("Master2_EnableStrategyOrderSliced", "0") == "1")
                    {
                        dataGrid.Columns[3].Visibility = Visibility.Visible;
                        btn_slicedSetting.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dataGrid.Columns[3].Visibility = Visibility.Collapsed;
                        btn_slicedSetting.Visibility = Visibility.Collapsed;
                    }
                }
                // The handler is removed while DisplayIndex values are set. Otherwise each change
                // would call SaveColumnSetting mid-restore and overwrite the saved list with a
                // half-restored order.
                dataGrid.ColumnDisplayIndexChanged -= DataGrid_ColumnDisplayIndexChanged;
                RestoreColumnSetting();
                dataGrid.ColumnDisplayIndexChanged += DataGrid_ColumnDisplayIndexChanged;
            }
        }

        /// <summary>
        /// Sends the distinct spread symbols, collected in a HashSet so duplicates collapse,
        /// together with m_txid.
        /// </summary>
        private void QueryPosition()
        {
            HashSet<string> symbols = new HashSet<string>();
            foreach (SpreadItem spreadItem in viewModel.SpreadItems)
            {
                symbols.Add(spreadItem.SpreadSymbol);
            }
            SpreadSettingModule.OrderService.QuerySpreadPosition(symbols, m_txid);
        }

        /// <summary>
        /// Reverses SaveColumnSetting. The saved list gives each column's display index in Columns
        /// order, and target inverts it into column index by display position. Columns are then
        /// placed in ascending display order. Example: "2,0,1" gives target [1,2,0], so column 1
        /// goes to 0, column 2 to 1 and column 0 to 2. A saved index outside the list's range
        /// throws and is logged, and targets beyond the current column count are skipped.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string strIniPath = Prop.AppRootPath + "UserSetting.ini";
                string nDisplayIndex = Util.ReadString("SpreadSetting", "ColumnIndex", "", strIniPath).ToString();
                if (nDisplayIndex != "")
                {
                    string[] indexes = nDisplayIndex.Split(new char[] { ',' });
                    int[] target = new int[indexes.Length];
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        target[int.Parse(indexes[i])] = i;
                    }

                    for(int i=0;i< target.Length; i++)
                    {
                        if (dataGrid.Columns.Count > target[i])
                        {
                            dataGrid.Columns[target[i]].DisplayIndex = i;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The row's SpreadItem comes from the button's Tag; a Tag of any other type does nothing.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                SpreadItem item = btn.Tag as SpreadItem;
                if (item != null)
                {
                    DeleteSpread(item);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation first. On OK it unsubscribes quotes, removes the spread from
        /// GreeksService, and calls Util.WriteString with a null key and value for the GUID's
        /// section of OrderSpread.ini. It then removes the row. Only editor mode broadcasts the
        /// reload message afterwards.
        /// </summary>
        private void DeleteSpread(SpreadItem item)
        {
            DialogWindow dlg = new DialogWindow(false);
            // [NAME] in the localized confirmation text is replaced with the spread name.
            dlg.txtBlock1.Text = Func.GetResource("SpreadSetting.DeleteConfirm", "是否确定删除策略：[NAME]？").ToString().Replace("[NAME]", item.Name);
            dlg.btn_ok.Content = Func.GetResource("SpreadSetting.Delete", "删除").ToString();
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
            if (dlg.DialogResult.HasValue && dlg.DialogResult.Value)
            {
                viewModel.UnSubSpreadSymbol(item);
                viewModel.GreeksService.RemoveSpread(item.SpreadSymbol);
                Util.WriteString(item.Guid, null, null, Common.file, "utf-8");
                viewModel.SpreadItems.Remove(item);

                if (bUseSpreadEditor)
                {
                    Func.SendMessage(this, Define.MessageType.Command, null, "SpreadSetting_UpdateOrderSpread");
                    SpreadSettingModule.QuoteService.TopicPublish("SpreadSetting_UpdateOrderSpread", 0, "");
                }
            }
        }

        /// <summary>
        /// Picks the account dialog variant from the TCSystemName global. The value is compared in
        /// lower case, so any casing of the tcvoltrader prefix selects AccountSettingWindowTW.
        /// </summary>
        private void btn_account_Click(object sender, RoutedEventArgs e)
        {
            if (Func.GetAppGlobalPermanentData("TCSystemName", "").ToLower().StartsWith("tcvoltrader"))
            {
                AccountSettingWindowTW win = new AccountSettingWindowTW(viewModel);
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
            }
            else
            {
                AccountSettingWindow win = new AccountSettingWindow(viewModel);
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
            }
        }

        /// <summary>
        /// Publishes the topic only when QuoteService is set; otherwise the click does nothing.
        /// </summary>
        private void btn_slicedSetting_Click(object sender, RoutedEventArgs e)
        {
            if (SpreadSettingModule.QuoteService != null)
            {
                SpreadSettingModule.QuoteService.TopicPublish("App_ShowSlicedSettingWindow", 0, "");
            }
        }

        /// <summary>
        /// Side 1 means buy and 2 means sell in both SendSpreadOrder and SendOrder. The row's
        /// SpreadItem comes from the button's Tag.
        /// </summary>
        private void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                SpreadItem item = btn.Tag as SpreadItem;
                if (item != null)
                {
                    if (bUseSpreadEditor)
                    {
                        SendSpreadOrder(item, 1);
                    }
                    else
                    {
                        SendOrder(item, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Same dispatch as btn_buy_Click, with side 2.
        /// </summary>
        private void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                SpreadItem item = btn.Tag as SpreadItem;
                if (item != null)
                {
                    if (bUseSpreadEditor)
                    {
                        SendSpreadOrder(item, 2);
                    }
                    else
                    {
                        SendOrder(item, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Editor-mode order: a single SpreadOrderData for the whole spread, priced from the item's
        /// live quote strings according to PriceType. Types 2 and 3 send nothing. A type outside
        /// 0–5 still sends, with Price left at its default.
        /// </summary>
        private void SendSpreadOrder(SpreadItem item, int side)
        {
            string strGuid = item.Guid;
            string symbol = item.SpreadSymbol;


            SpreadOrderData spreadOrderData = new SpreadOrderData();
            spreadOrderData.SpreadGuid = strGuid;
            spreadOrderData.Symbol = symbol;
            spreadOrderData.BSType = side == 1 ? BSType.Buy : BSType.Sell;
            spreadOrderData.OrderQty = item.Qty;
            switch (item.PriceType)
            {
                // PriceType 0 crosses the market (buy at ask, sell at bid); type 1 rests on its
                // own side (buy at bid, sell at ask).
                case 0:
                    //價平
                    if (spreadOrderData.BSType == BSType.Buy)
                    {
                        spreadOrderData.Price = item.AskString;
                    }
                    else
                    {
                        spreadOrderData.Price = item.BidString;
                    }
                    break;
                case 1:
                    //價優
                    if (spreadOrderData.BSType == BSType.Buy)
                    {
                        spreadOrderData.Price = item.BidString;
                    }
                    else
                    {
                        spreadOrderData.Price = item.AskString;
                    }
                    break;
                case 2:
                    //停損
                    return;
                case 3:
                    //StopLimit
                    return;
                case 4:
                    //觸價
                    spreadOrderData.Price = item.TradingPriceString;
                    break;
                case 5:
                    //Mid
                    spreadOrderData.Price = item.MidString;
                    break;
            }
            SpreadSettingModule.OrderService.SendSpreadOrder(spreadOrderData);
        }

        /// <summary>
        /// Non-editor order: splits the spread into one OrderData per leg and per account and sends
        /// each through OrderService. Leg i's sign sets its side relative to the click, and |qty|
        /// times SetQty sets its size. Every order from one click shares strGuid2 and SendTime, so
        /// OrderStrategyHistory.ini groups them under the section "strGuid_strGuid2". Failures are
        /// logged.
        /// </summary>
        private void SendOrder(SpreadItem item, int Side)
        {
            try
            {
                string strGuid = item.Guid;
                // Legs are read from the saved section, not from the in-memory item.
                string symbol = Util.ReadString(strGuid, "Symbol", "", Common.file, "utf-8", 20480);
                string qty = Util.ReadString(strGuid, "Qty", "", Common.file, "utf-8", 20480);
                string strSetQty = Util.ReadString(strGuid, "SetQty", "", Common.file);
                int iSetQty = 1;
                if (!int.TryParse(strSetQty, out iSetQty))
                {
                    iSetQty = 1;
                }
                // Suffix shared by every order of this click; GetOrderGuid shows how it is built.
                string strGuid2 = GetOrderGuid();
                string[] symbols = symbol.Split(new char[] { ',' });
                string[] qtys = qty.Split(new char[] { ',' });

                //確認有所有的下單帳號
                for (int i = 0; i < symbols.Length; i++)
                {
                    // A missing account for any leg shows the dialog and returns before the first
                    // order is sent, so no leg goes out alone; the dialog does not name the leg.
                    string Symbol1 = symbols[i];
                    // Accounts are looked up by the converted symbol, while the sub-account
                    // matching below still tests the original symbol's prefix.
                    string Symbol2 = Common.ConvertFromHOT(Symbol1);
                    if (GetAccount(Symbol2, item) == null)
                    {
                        DialogWindow dlgOrderPlaced = new DialogWindow(false);
                        dlgOrderPlaced.txtBlock1.Text = Func.GetResource("SpreadSetting.SemeltaZoccount", "請設定下單账号").ToString().Replace("[NAME]", item.Name);
                        dlgOrderPlaced.btn_ok.Content = Func.GetResource("SpreadSetting.Close", "关闭").ToString();
                        dlgOrderPlaced.Owner = Window.GetWindow(this);
                        dlgOrderPlaced.btn_no.Visibility = Visibility.Collapsed;
                        dlgOrderPlaced.ShowDialog();
                        return;
                    }
                }

                Common.ShowNewOrderPlaceCountMessage(this);

                string SendTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
                TradingAccount account = null;
                bool bOrderHistory = false;
                for (int i = 0; i < symbols.Length; i++)
                {
                    string Symbol1 = symbols[i];
                    int Qty1 = 0;
                    int.TryParse(qtys[i], out Qty1);
                    string Symbol2 = Common.ConvertFromHOT(Symbol1);
                    account = GetAccount(Symbol2, item);

                    

                    List<string> list_brokerid = new List<string>();
                    List<string> list_accountid = new List<string>();
                    List<string> list_brokergroup = new List<string>();
                    Dictionary<string, int> qtyDict = new Dictionary<string, int>();

                    // Example: a leg quantity of -2 with SetQty 3 gives qty2 = 6. The sign stays
                    // in Qty1 and only decides the side.
                    int qty2 = Math.Abs(Qty1) * iSetQty;
                    // Keyed "broker-account". For a plain account this entry is the order
                    // quantity. A UNIVERSAL account sends only its sub-accounts, whose quantities
                    // come from the DoSomething reply.
                    qtyDict[account.BrokerId + "-" + account.AccountId] = qty2;
                    // A UNIVERSAL account fans out to those sub-accounts whose AccountType letter
                    // matches the leg's product prefix: S for TC.S, F for TC.F, O for TC.O. Each
                    // is passed as "broker|account|QtyOrMultiplier|4|True", and the entries are
                    // joined with '~'.
                    if (account.AccountGroupType == AccountGroupType.UNIVERSAL)
                    {
                        List<string> list_subacct = new List<string>();
                        foreach (SubAccount subAccount in account.SubAccounts)
                        {
                            if (((subAccount.AccountType.Contains("S") && Symbol1.StartsWith("TC.S")) ||
                            (subAccount.AccountType.Contains("F") && Symbol1.StartsWith("TC.F")) ||
                            (subAccount.AccountType.Contains("O") && Symbol1.StartsWith("TC.O"))))
                            {
                                list_brokerid.Add(subAccount.BrokerId);
                                list_accountid.Add(subAccount.AccountId);
                                list_subacct.Add(string.Format("{0}|{1}|{2}|{3}|{4}", subAccount.BrokerId, subAccount.AccountId, subAccount.QtyOrMultiplier, 4, true));
                            }
                        }

                        JObject param = new JObject()
                        {
                            ["BrokerID"] = account.BrokerId,
                            ["Account"] = account.AccountId,
                            ["Symbol"] = Symbol1,
                            ["SubAcctOrdData"] = string.Join("~", list_subacct),
                            ["OrderQty"] = Math.Abs(qty2).ToString()
                        };
                        object jsonResult = "";
                        string strParam = param.ToString(Formatting.None);
                        commonLogs.Debug(this, "DoSomething 10 1 " + strParam);
                        // jsonResult is read as a JSON array of objects with BrokerID, Account and
                        // Multiple. Each Multiple becomes that sub-account's order quantity,
                        // negated when qty2 is not positive. A parse error is logged and leaves
                        // the sub-accounts without quantities.
                        SpreadSettingModule.OrderService.DoSomething(10, 1, strParam, ref jsonResult);
                        commonLogs.Debug(this, "DoSomething ret= " + jsonResult.ToString());
                        try
                        {
                            if (jsonResult != null && !string.IsNullOrEmpty(jsonResult.ToString()))
                            {
                                foreach (JObject j in JsonConvert.DeserializeObject(jsonResult.ToString()) as JArray)
                                {
                                    string brokerId = j["BrokerID"].ToString();
                                    string accountId = j["Account"].ToString();
                                    int Multiple = 0;
                                    // An entry whose Multiple is not an integer gets no quantity
                                    // and later takes the -24 path.
                                    if (int.TryParse(j["Multiple"].ToString(), out Multiple))
                                    {
                                        if (qty2 > 0)
                                        {
                                            qtyDict[brokerId + "-" + accountId] = Multiple;
                                        }
                                        else
                                        {
                                            qtyDict[brokerId + "-" + accountId] = -Multiple;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            commonLogs.Error(this, ex);
                        }
                    }
                    else
                    {
                        list_brokerid.Add(account.BrokerId);
                        list_accountid.Add(account.AccountId);
                        list_brokergroup.Add(account.BrokerGroup);
                    }


                    for (int k = 0; k < list_brokerid.Count; k++)
                    {
                        string brokerId = list_brokerid[k];
                        string accountId = list_accountid[k];
                        // Sub-accounts carry no broker group in these lists, so they use the
                        // parent account's BrokerGroup for the sliced-setting lookup.
                        string brokergroup = k < list_brokergroup.Count ? list_brokergroup[k] : account.BrokerGroup;
                        OrderData o = new OrderData();
                        o.ExtCommands = "FitOrderFreq=1";
                        // The tag "<spread guid>_<click id>_<name>" ties every leg order to this
                        // spread and to this click.
                        o.Strategy = strGuid + "_" + strGuid2 + "_" + item.Name;
                        o.BrokerId = brokerId;
                        o.AccountId = accountId;
                        o.Symbol = Symbol2;
                        int q1;
                        // A sub-account with no quantity from the reply shows the -24 error and
                        // returns from SendOrder. That order and every later one are not sent, and
                        // the Name and SendTime history keys are not written.
                        if (qtyDict.TryGetValue(brokerId + "-" + accountId, out q1))
                        {
                            o.OrderQty = q1;
                        }
                        else
                        {
                            o.OrderQty = 0;

                            //手數不可為0
                            int error = -24;
                            string errMsg= Util.GetNewOrderErrorMsg(error);
                            commonLogs.Debug(this, "[SendOrder] Qty<=0 --> show -24 error");
                            if (error < 0)
                            {
                                // The error dialog is queued on the application dispatcher, so
                                // SendOrder returns before it appears. The dialog centers on the
                                // screen when the main window is under 100 px tall.
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    TCoreAPI.DialogWindow dialogWindow = new TCoreAPI.DialogWindow(false);
                                    dialogWindow.txtBlock1.Text = errMsg;
                                    dialogWindow.btn_no.Visibility = Visibility.Collapsed;
                                    dialogWindow.Owner = Application.Current.MainWindow;
                                    if (Application.Current.MainWindow.ActualHeight < 100)
                                    {
                                        dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                    dialogWindow.ShowDialog();
                                }));
                            }
                            return;
                        }
                        // Buying the spread buys the positive legs and sells the rest, and selling
                        // mirrors this. Example: legs 1 and -1 clicked Sell give Sell, then Buy.
                        if (Side == 1)
                        {
                            o.BSType = Qty1 > 0 ? BSType.Buy : BSType.Sell;
                        }
                        else
                        {
                            o.BSType = Qty1 > 0 ? BSType.Sell : BSType.Buy;
                        }
                        // Any PositionEffect value outside 0–3 falls back to IGNORE, the same as
                        // 0.
                        switch (item.PositionEffect)
                        {
                            case 0:
                                o.OpenClose = OpenCloseType.IGNORE;
                                break;
                            case 1:
                                o.OpenClose = OpenCloseType.AUTO;
                                break;
                            case 2:
                                o.OpenClose = OpenCloseType.NEW;
                                break;
                            case 3:
                                o.OpenClose = OpenCloseType.COVER;
                                break;
                            default:
                                o.OpenClose = OpenCloseType.IGNORE;
                                break;
                        }
                        // DisplayPrice follows the same ask/bid pairing as SendSpreadOrder,
                        // written as a tick-offset string. Types 2 and 3 return from SendOrder at
                        // the first leg, so no order goes out. Type 4 sends a TRIGGER IOC order
                        // with no DisplayPrice.
                        switch (item.PriceType)
                        {
                            case 0:
                                //價平 等於市價
                                o.OrderType = OrderType.LIMIT;
                                if (o.BSType == BSType.Buy)
                                {
                                    o.DisplayPrice = "ASK+0T";
                                }
                                else
                                {
                                    o.DisplayPrice = "BID+0T";
                                }
                                o.TimeInForce = TimeInForce.ROD;
                                break;
                            case 1:
                                //價優 等於限價
                                o.OrderType = OrderType.LIMIT;
                                if (o.BSType == BSType.Buy)
                                {
                                    o.DisplayPrice = "BID+0T";
                                }
                                else
                                {
                                    o.DisplayPrice = "ASK+0T";
                                }
                                o.TimeInForce = TimeInForce.ROD;
                                break;
                            case 2:
                                //停損
                                return;
                            case 3:
                                //StopLimit
                                return;
                            case 4:
                                //觸價
                                o.OrderType = OrderType.TRIGGER;
                                o.TimeInForce = TimeInForce.IOC;
                                break;
                            case 5:
                                //Mid
                                o.OrderType = OrderType.LIMIT;
                                o.DisplayPrice = "MID+0T";
                                o.TimeInForce = TimeInForce.ROD;
                                break;
                        }
                        
                        // Sliced fields are added only when the global switch is "1" and the
                        // spread enables slicing. The setting is a comma list of KEY:value pairs,
                        // and TYPE 1 negates QTY: "TYPE:1,QTY:5" gives DiscloseQty -5. With no
                        // setting, DiscloseQty stays -1 while SlicedType is still 4.
                        if (Func.GetAppGlobalPermanentData("Master2_EnableStrategyOrderSliced", "0") == "1" && item.EnableSliced)
                        {
                            int discloseQty = -1;
                            string strSetting = Util.GetSlicedSetting(brokergroup, o.AccountId, o.Symbol);
                            if (!string.IsNullOrEmpty(strSetting))
                            {
                                int foreType = -1;
                                foreach (string s in strSetting.Split(new char[] { ',' }))
                                {
                                    string[] token = s.Split(new char[] { ':' });
                                    if (token[0] == "TYPE")
                                    {
                                        int.TryParse(token[1], out foreType);
                                    }
                                    else if (token[0] == "QTY")
                                    {
                                        int.TryParse(token[1], out discloseQty);
                                    }
                                }
                                if (foreType == 1)
                                {
                                    discloseQty = -discloseQty;
                                }
                            }
                            o.SlicedType = 4;
                            o.DiscloseQty = discloseQty;
                        }

                        // History records a summary OrderType for each PriceType: 0 MARKET, 1
                        // MARKET_CROSS, 4 TRIGGER, 5 MID_PRICE. For 0, 1 and 5 the order actually
                        // sent is LIMIT.
                        JObject jsonObject = new JObject();
                        if (item.PriceType == 0)
                        {
                            jsonObject["OrderType"] = OrderType.MARKET.ToString();
                        }
                        else if (item.PriceType == 1)
                        {
                            jsonObject["OrderType"] = OrderType.MARKET_CROSS.ToString();
                        }
                        else if(item.PriceType == 4)
                        {
                            jsonObject["OrderType"] = OrderType.TRIGGER.ToString();
                        }
                        else if(item.PriceType == 5)
                        {
                            jsonObject["OrderType"] = OrderType.MID_PRICE.ToString();
                        }
                        else
                        {
                            jsonObject["OrderType"] = o.OrderType.ToString();
                        }
                        jsonObject["OpenClose"] = o.OpenClose.ToString();
                        jsonObject["TimeInForce"] = o.TimeInForce.ToString();
                        jsonObject["OrderQty"] = o.OrderQty;
                        jsonObject["Side"] = o.BSType == BSType.Buy ? 1 : 2;
                        jsonObject["SendTime"] = SendTime;

                        // One key per leg and account, "OrderSetting_<symbol>,<broker>-<account>",
                        // under the section "strGuid_strGuid2". It is written before
                        // OrderService.SendOrder runs.
                        Util.WriteString(strGuid + "_" + strGuid2, "OrderSetting_" + Symbol2 + "," + o.BrokerId + "-" + o.AccountId, jsonObject.ToString(Formatting.None), Common.file_history, "utf-8");

                        bOrderHistory = true;

                        SpreadSettingModule.OrderService.SendOrder(o);
                        commonLogs.Debug(this, "[NewOrder] Symbol=" + o.Symbol
                        + " BrokerId=" + o.BrokerId
                        + " AccountId=" + o.AccountId
                        + " OrderQty=" + o.OrderQty
                        + " BSType=" + o.BSType.ToString()
                        + " OrderType=" + o.OrderType.ToString()
                        + " TimeInForce=" + o.TimeInForce.ToString()
                        + " OpenClose=" + o.OpenClose.ToString()
                        + " DisplayPrice=" + o.DisplayPrice
                        + " SlicedType=" + o.SlicedType.ToString()
                        + " DiscloseQty=" + o.DiscloseQty.ToString()
                        + " Strategy=" + o.Strategy
                    );
                    }

                    
                }
                // StrategyManager.UpdateHistory is sent once per click, and only when at least one
                // order record was written. Name and SendTime are written after it.
                if (bOrderHistory)
                {
                    Func.SendMessage(this, Define.MessageType.Command, "", "StrategyManager.UpdateHistory");
                }
                Util.WriteString(strGuid + "_" + strGuid2, "Name", item.Name, Common.file_history, "utf-8");
                Util.WriteString(strGuid + "_" + strGuid2, "SendTime", SendTime, Common.file_history, "utf-8");
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

        }

        /// <summary>
        /// Finds the TradingAccount for a leg symbol, or returns null. Editor mode reads the
        /// spread's own Symbol and Account lists, which are parallel by index, and takes the
        /// account beside the first exact symbol match. Non-editor mode reads one shared account
        /// from the ACCOUNT section, chosen by exchange and product prefix. The "broker-account"
        /// text is then matched against Common.list_tradingAccount. No match, an empty value or an
        /// error gives null.
        /// </summary>
        private TradingAccount GetAccount(string symbol, SpreadItem item)
        {
            TradingAccount account = null;
            try
            {
                string brokerAccount = "";
                if (bUseSpreadEditor)
                {
                    string strGuid = item.Guid;
                    string symbols = Util.ReadString(strGuid, "Symbol", "", Common.file_account);
                    string accounts = Util.ReadString(strGuid, "Account", "", Common.file_account);

                    string[] tokenSymbols = symbols.Split(new char[] { ',' });
                    string[] tokenAccounts = accounts.Split(new char[] { ',' });

                    for (int i = 0; i < tokenSymbols.Length; i++)
                    {
                        if (tokenSymbols[i] == symbol)
                        {
                            // An Account list shorter than Symbol throws here, and the catch
                            // returns null.
                            brokerAccount = tokenAccounts[i];
                            break;
                        }
                    }
                }
                else
                {
                    // Each exchange has one key per product class. SSE and SZSE share a key for
                    // futures and options ("SSE.FO", "SZSE.FO") and use a separate key for stock.
                    // A symbol with none of the listed prefixes gets no account.
                    if (symbol.StartsWith("TC.S.SSE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "SSE.S", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.F.SSE") || symbol.StartsWith("TC.O.SSE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "SSE.FO", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.F.CFFEX"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "CFFEX.F", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.O.CFFEX"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "CFFEX.O", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.S.SZSE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "SZSE.S", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.F.SZSE") || symbol.StartsWith("TC.O.SZSE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "SZSE.FO", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.F.SHFE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "SHFE.F", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.O.SHFE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "SHFE.O", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.F.DCE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "DCE.F", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.O.DCE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "DCE.O", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.F.CZCE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "CZCE.F", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.O.CZCE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "CZCE.O", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.F.INE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "INE.F", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.O.INE"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "INE.O", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.F.GFEX"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "GFEX.F", "", Common.file_account);
                    }
                    else if (symbol.StartsWith("TC.O.GFEX"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "GFEX.O", "", Common.file_account);
                    }

                    else if (symbol.StartsWith("TC.F.TWF"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "TWF.F", "", Common.file);
                    }
                    else if (symbol.StartsWith("TC.O.TWF"))
                    {
                        brokerAccount = Util.ReadString("ACCOUNT", "TWF.O", "", Common.file);
                    }
                }

                if (!string.IsNullOrEmpty(brokerAccount))
                {
                    foreach (TradingAccount ta in Common.list_tradingAccount)
                    {
                        if (ta.BrokerId + "-" + ta.AccountId == brokerAccount)
                        {
                            account = ta;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            return account;
        }

        /// <summary>
        /// Instance hash code plus the time to the millisecond: hash 1234 at 09:30:15.123 gives
        /// "1234093015123". Two clicks on one view within the same millisecond produce the same
        /// value.
        /// </summary>
        private string GetOrderGuid()
        {
            return this.GetHashCode().ToString() + DateTime.Now.ToString("HHmmssfff");
        }

        /// <summary>
        /// Applies the saved row order on demand, using the same routine that runs after first
        /// load.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            ReadGuidOrder();
        }

        /// <summary>
        /// Reorders SpreadItems to match the comma list of GUIDs saved under [SpreadSetting]
        /// GuidOrder in UserSetting.ini. GUIDs not present in the list are dropped, then each
        /// remaining one is moved to position i. Example: rows X,Y,Z with saved "Z,Q,X" match Z and
        /// X, so Z moves to 0 and X to 1, giving Z,X,Y; unlisted rows keep their relative order
        /// after them. Returns true whenever a non-empty list was processed, even with no match.
        /// Returns false when the file or value is missing, or on error.
        /// </summary>
        private bool ReadGuidOrder()
        {
            try
            {
                string strIniPath = Prop.AppRootPath + "UserSetting.ini";
                if (File.Exists(strIniPath))
                {
                    string strGuidOrder = Util.ReadString("SpreadSetting", "GuidOrder", "", strIniPath).ToString();
                    if (!string.IsNullOrEmpty(strGuidOrder))
                    {
                        string[] orders = strGuidOrder.Split(new char[] { ',' });
                        List<string> exist_guid = new List<string>();
                        for (int i = 0; i < orders.Length; i++)
                        {
                            string guid = orders[i];
                            foreach (SpreadItem item in viewModel.SpreadItems)
                            {
                                if (item.Guid == guid)
                                {
                                    exist_guid.Add(guid);
                                    break;
                                }
                            }
                        }

                        for (int i = 0; i < exist_guid.Count; i++)
                        {
                            SpreadItem savedItem = null;
                            foreach (SpreadItem item in viewModel.SpreadItems)
                            {
                                if (item.Guid == exist_guid[i])
                                {
                                    savedItem = item;
                                    break;
                                }
                            }
                            if (savedItem != null)
                            {
                                int newIndex = viewModel.SpreadItems.IndexOf(savedItem);
                                viewModel.SpreadItems.Move(newIndex, i);
                            }
                        }
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            return false;
        }


        /// <summary>
        /// When the user sorts a grid, the GuidOrder value in UserSetting.ini is written as null;
        /// this happens only if the file already exists.
        /// </summary>
        private void dataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                string strIniPath = Prop.AppRootPath + "UserSetting.ini";
                if (File.Exists(strIniPath))
                {
                    Util.WriteString("SpreadSetting", "GuidOrder", null, strIniPath);
                }
            }
            catch(Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Row-level edit button; the SpreadItem comes from the button's Tag.
        /// </summary>
        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                SpreadItem item = btn.Tag as SpreadItem;
                if (item != null)
                {
                    OpenEditor(item);
                }
            }
        }

        /// <summary>
        /// 開啟組合編輯器
        /// </summary>
        /// <param name="item"></param>
        private void OpenEditor(SpreadItem item)
        {
            // Editor mode sends the same SpreadEditor tab request as the add button, with the
            // spread's GUID as Param.
            if (bUseSpreadEditor)
            {
                OpenAddNewTabWidgetEventPlatformArgs newTabArgs = new OpenAddNewTabWidgetEventPlatformArgs(this, this.channel);
                newTabArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SpreadSetting);
                newTabArgs.Args = MenuGroupItems.SpreadEditor;
                newTabArgs.IsTopmost = true;
                newTabArgs.From = this.mdiWindow;
                newTabArgs.Param = item.Guid;
                this.eventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SpreadSetting).Publish(newTabArgs);
            }
            else
            {
                // Non-editor mode reopens SettingWindowView prefilled from dict_SymbolQty, in that
                // dictionary's key order. The second list holds GetPrice's strike text for each
                // symbol, which is empty for legs that are not options.
                List<string> list_symbol = new List<string>();
                List<string> list_symbolname = new List<string>();
                List<int> list_qty = new List<int>();
                foreach (string symbol in item.dict_SymbolQty.Keys)
                {
                    list_symbol.Add(symbol);
                    list_symbolname.Add(GetPrice(symbol));
                    list_qty.Add(item.dict_SymbolQty[symbol]);
                }

                SettingWindowView dlg = new SettingWindowView(item.Guid, item.Name, list_symbol, list_symbolname, list_qty);
                dlg.Owner = Application.Current.MainWindow;
                dlg.ShowDialog();

                if (dlg.DialogResult.HasValue && dlg.DialogResult.Value)
                {
                    List<string> list_editedSymbol = new List<string>();
                    List<int> list_editedQty = new List<int>();
                    foreach (var legItem in dlg.viewModel.symbolItems)
                    {
                        list_editedSymbol.Add(legItem.Symbol);
                        list_editedQty.Add(legItem.Qty);
                    }

                    // Same two-leg minimum as adding. The edited spread keeps its GUID but is
                    // rebuilt with the default SetQty, PriceType, sliced and PositionEffect
                    // values, so those settings return to their defaults.
                    if (list_editedSymbol.Count >= 2)
                    {
                        SpreadItem settingItem = new SpreadItem(viewModel, item.Guid, dlg.viewModel.SpreadSymbol, dlg.viewModel.SpreadName, string.Join(",", list_editedSymbol), string.Join<int>(",", list_editedQty), 1, 0, "0",1);
                        Common.SaveSpread(settingItem);

                        ObservableCollection<SpreadDetailItem> spreadDetailItem = new ObservableCollection<SpreadDetailItem>();

                        for (int i = 0; i < list_editedSymbol.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(list_editedSymbol[i]))
                            {
                                SpreadDetailItem detailItem = new SpreadDetailItem
                                {
                                    ProductShowName = Util.GetProductShowName2(list_editedSymbol[i]),
                                    SymbolName = Util.GetSymbolName(list_editedSymbol[i]),
                                    Price = GetPrice(list_editedSymbol[i]),
                                    Qty = list_editedQty[i].ToString()
                                };
                                spreadDetailItem.Add(detailItem);
                            }
                        }
                        settingItem.spreadDetailItem = spreadDetailItem;

                        // The old row is unsubscribed and dropped from GreeksService. Its section
                        // is passed to Util.WriteString with a null key and value, and the row is
                        // removed from the list. EditSpread then saves the new item again, after
                        // that write.
                        SpreadItem orgItem = viewModel.SpreadItems.FirstOrDefault(x => x.Guid == settingItem.Guid);
                        if (orgItem != null)
                        {
                            viewModel.UnSubSpreadSymbol(orgItem);
                            viewModel.GreeksService.RemoveSpread(orgItem.SpreadSymbol);
                            Util.WriteString(orgItem.Guid, null, null, Common.file, "utf-8");
                            viewModel.SpreadItems.Remove(orgItem);
                        }
                        EditSpread(settingItem, dlg.viewModel.SpreadSymbol, dlg.viewModel.SpreadName, list_editedSymbol, list_editedQty);

                        Func.SendMessage(this, Define.MessageType.Command, null, "SpreadSetting_UpdateOrderSpread");
                        SpreadSettingModule.QuoteService.TopicPublish("SpreadSetting_UpdateOrderSpread", 0, "");

                        // Appended at the end, so an edited spread moves to the last row. Its
                        // quotes are resubscribed here on the UI thread, not on a background
                        // thread as in the load path.
                        viewModel.SpreadItems.Add(settingItem);
                        viewModel.UnSubSpreadSymbol(settingItem);
                        viewModel.SubSpreadSymbol(settingItem);
                    }
                }
            }
        }

        /// <summary>
        /// Walks up from the clicked element to its DataGridCell, stopping at a column header,
        /// which is ignored, and then up to the DataGridRow. The row's index in the grid's Items
        /// can differ from its index in SpreadItems when the view is sorted, so the item is looked
        /// up again in SpreadItems before DetailVisibility is set.
        /// </summary>
        private void btn_expand_Checked(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                dep = VisualTreeHelper.GetParent(dep);

            if (dep is DataGridCell)
            {
                while ((dep != null) && !(dep is DataGridRow))
                    dep = VisualTreeHelper.GetParent(dep);

                DataGridRow ItemRow = dep as DataGridRow;
                if (ItemRow != null)
                {
                    // Uses whichever grid owns the row, so the handler serves both grids; this
                    // local hides the dataGrid field.
                    DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(ItemRow) as DataGrid;
                    int nIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(ItemRow);
                    SpreadItem item = dataGrid.Items[nIndex] as SpreadItem;
                    if (item != null)
                    {
                        nIndex = viewModel.SpreadItems.IndexOf(item);
                        viewModel.SpreadItems[nIndex].DetailVisibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Same row lookup as btn_expand_Checked, setting DetailVisibility to Collapsed.
        /// </summary>
        private void btn_expand_UnChecked(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                dep = VisualTreeHelper.GetParent(dep);

            if (dep is DataGridCell)
            {
                while ((dep != null) && !(dep is DataGridRow))
                    dep = VisualTreeHelper.GetParent(dep);

                DataGridRow ItemRow = dep as DataGridRow;
                if (ItemRow != null)
                {
                    DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(ItemRow) as DataGrid;
                    int nIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(ItemRow);
                    SpreadItem item = dataGrid.Items[nIndex] as SpreadItem;
                    if (item != null)
                    {
                        nIndex = viewModel.SpreadItems.IndexOf(item);
                        viewModel.SpreadItems[nIndex].DetailVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Same row lookup as the expand handlers, applied to ButtonVisibility.
        /// </summary>
        private void btn_lock_Checked(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                dep = VisualTreeHelper.GetParent(dep);

            if (dep is DataGridCell)
            {
                while ((dep != null) && !(dep is DataGridRow))
                    dep = VisualTreeHelper.GetParent(dep);

                DataGridRow ItemRow = dep as DataGridRow;
                if (ItemRow != null)
                {
                    DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(ItemRow) as DataGrid;
                    int nIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(ItemRow);
                    SpreadItem item = dataGrid.Items[nIndex] as SpreadItem;
                    if (item != null)
                    {
                        nIndex = viewModel.SpreadItems.IndexOf(item);
                        viewModel.SpreadItems[nIndex].ButtonVisibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Same row lookup, setting ButtonVisibility to Collapsed.
        /// </summary>
        private void btn_lock_UnChecked(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                dep = VisualTreeHelper.GetParent(dep);

            if (dep is DataGridCell)
            {
                while ((dep != null) && !(dep is DataGridRow))
                    dep = VisualTreeHelper.GetParent(dep);

                DataGridRow ItemRow = dep as DataGridRow;
                if (ItemRow != null)
                {
                    DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(ItemRow) as DataGrid;
                    int nIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(ItemRow);
                    SpreadItem item = dataGrid.Items[nIndex] as SpreadItem;
                    if (item != null)
                    {
                        nIndex = viewModel.SpreadItems.IndexOf(item);
                        viewModel.SpreadItems[nIndex].ButtonVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Toolbar edit acts on the row selected in dataGrid_spread and does nothing when no row is
        /// selected.
        /// </summary>
        private void btn_edit_Click_1(object sender, RoutedEventArgs e)
        {
            if (temp_item != null)
            {
                OpenEditor(temp_item);
            }
        }

        /// <summary>
        /// Keeps temp_item in step with the editor grid's selection, and enables the edit button
        /// only while a row is selected.
        /// </summary>
        private void dataGrid_spread_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            temp_item = dataGrid_spread.SelectedItem as SpreadItem;
            btn_edit.IsEnabled = temp_item != null;
        }

        /// <summary>
        /// First tick after 500 ms, then every 5 s. An existing timer is only rescheduled, so
        /// repeated calls never create a second timer.
        /// </summary>
        public void StartCheckTradableTime()
        {
            if (timer == null)
            {
                timer = new System.Threading.Timer(CheckTradableTime, null, 500, 5000);
            }
            else
            {
                timer.Change(500, 5000);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and loops over a ToList copy of the items. Status is 2 for
        /// items with a RongDuanSymbol; otherwise it is 1 when every leg is inside a trading window
        /// and 0 when not. Errors are swallowed, and the next tick tries again.
        /// </summary>
        private void CheckTradableTime(object state)
        {
            try
            {
                foreach (SpreadItem item in viewModel.SpreadItems.ToList())
                {
                    if (!string.IsNullOrEmpty(item.RongDuanSymbol))
                    {
                        item.Status = 2;
                    }
                    else
                    {
                        int bStatus = IsAllSymbolTradableNow(item.list_symbol);
                        item.Status = bStatus;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns 1 only when every symbol is inside one of its trading windows at server time. It
        /// returns 0 as soon as one symbol is not, or on any error, and an empty list returns 1.
        /// TradableTime is a ';'-separated list of "HH:mm~HH:mm" windows.
        /// </summary>
        private int IsAllSymbolTradableNow(List<string> symbols)
        {
            int nStatus = 0;
            try
            {
                DateTime dTimeNow = GetTimeNow();

                foreach (string symbol in symbols)
                {
                    string[] timeTokens = Util.GetInstrumentInfo(symbol).TradableTime.Split(new char[] { ';' });
                    bool bTradable = false;
                    string symbolName = Util.GetSymbolName(symbol);
                    foreach (string timeToken in timeTokens)
                    {
                        string start = timeToken.Split(new char[] { '~' })[0];
                        string end = timeToken.Split(new char[] { '~' })[1];

                        // DateTime.Parse gives an Unspecified kind, which ToLocalTime treats as
                        // UTC, so each window is shifted to local time. The next two lines keep
                        // only the shifted HH:mm and place it back on the server's date. Example
                        // on a UTC+8 machine: "13:00~21:00" becomes 21:00 to 05:00.
                        DateTime start_time = DateTime.Parse(string.Format("{0:yyyy/MM/dd} {1}:00", dTimeNow, start)).ToLocalTime();
                        DateTime end_time = DateTime.Parse(string.Format("{0:yyyy/MM/dd} {1}:00", dTimeNow, end)).ToLocalTime();
                        start_time = DateTime.Parse(string.Format("{0:yyyy/MM/dd} {1}:00", dTimeNow, start_time.ToString("HH:mm")));
                        end_time = DateTime.Parse(string.Format("{0:yyyy/MM/dd} {1}:00", dTimeNow, end_time.ToString("HH:mm")));
                        // An end earlier than its start wraps past midnight. If now is at or
                        // before the end, the window began yesterday; otherwise it ends tomorrow.
                        // Continuing the example, 02:00 falls inside yesterday 21:00 to 05:00, so
                        // the leg is tradable; both bounds are inclusive.
                        if (end_time < start_time)
                        {
                            if (dTimeNow <= end_time)
                            {
                                start_time = start_time.AddDays(-1);
                            }
                            else
                            {
                                end_time = end_time.AddDays(1);
                            }
                        }
                        if (dTimeNow >= start_time && dTimeNow <= end_time)
                        {
                            bTradable = true;
                            break;
                        }
                    }
                    if (!bTradable)
                    {
                        return 0;
                    }
                }
                nStatus = 1;
            }
            catch
            {
                nStatus = 0;
            }
            return nStatus;
        }

        /// <summary>
        /// The server date is read as eight digits (year, month, day), re-joined with slashes and
        /// the server time, then parsed. A shorter string throws, which IsAllSymbolTradableNow
        /// turns into status 0.
        /// </summary>
        private DateTime GetTimeNow()
        {
            string serverDate = m_gobalSetting.GetServerDate();
            string serverTime = m_gobalSetting.GetServerTime();
            return DateTime.Parse(serverDate.Substring(0, 4) + @"/" + serverDate.Substring(4, 2) + @"/" + serverDate.Substring(6, 2) + " " + serverTime);
        }

        /// <summary>
        /// Toolbar delete for the selected editor row; DeleteSpread still asks for confirmation.
        /// </summary>
        private void btn_delete_Click_1(object sender, RoutedEventArgs e)
        {
            if (temp_item != null)
            {
                DeleteSpread(temp_item);
            }
        }

        /// <summary>
        /// After a position-effect choice, column 4 is set to a fixed width and back to Auto at
        /// ContextIdle, so it measures its new content again. Errors are logged.
        /// </summary>
        private void comboBox_positionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                new ThreadStart(() =>
                                {
                                    try
                                    {
                                        dataGrid.Columns[4].Width = new DataGridLength(dataGrid.Columns[4].ActualWidth);
                                        dataGrid.Columns[4].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                        
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }

                                }));
        }

        /// <summary>
        /// Double-clicking the editor grid opens the editor for the selected row, like the toolbar
        /// edit button.
        /// </summary>
        private void dataGrid_spread_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (temp_item != null)
            {
                OpenEditor(temp_item);
            }
        }

        /// <summary>
        /// Asks through QuoteService for the spread strategy setting window. The panel that raises
        /// this event is made visible in the constructor when EnableSpreadStrategySetting is "1".
        /// </summary>
        private void grid_spreadStrategySetting_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SpreadSettingModule.QuoteService.TopicPublish("App_ShowSpreadStrategySettingWindow", 0, "");
        }

    }
}
