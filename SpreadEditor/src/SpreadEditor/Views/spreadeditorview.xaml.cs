/*
 * Builds or edits a spread of two to five legs and stores it as one section of an INI file that
 * sits beside the entry executable. Each leg is a SymbolItemView row in stackPanel, and its id
 * A..E is its position in the panel. The typed formula drives each leg's side, and the
 * execution-order and order-type choices drive each leg's time-in-force and chase flag. A symbol
 * picked in an external selector comes back through the channel's event platform and lands on the
 * row held in temp_SymbolItemView. On confirm, the inputs are validated and turned into a
 * definition that is registered with the Greeks service, the section is written, and other windows
 * are told through several message paths. Opening with a section Guid loads that section instead
 * and locks the name and contracts.
 */
using Newtonsoft.Json.Linq;
using Prism.Events;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using SpreadSetting;
using System;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;
using SpreadEditor.ViewModels;
using System.Windows.Threading;

namespace SpreadEditor.Views
{
    /// <summary>
    /// SpreadEditorView.xaml 的交互逻辑
    /// </summary>
    public partial class SpreadEditorView : UserControl, IDisposable, IChannelObject, IMdiChildAppendContent, IWidget, IMasterOpenWidget
    {
        /// <summary>
        /// Host window of this view, set through SetMdiWindow. It is used to close the view, as one
        /// target for the save notifications, and as the From window of the symbol picker.
        /// </summary>
        protected IMdiWindow mdiWindow;
        public IMdiWindow MdiWindow { get { return mdiWindow; } }

        /// <summary>
        /// Last fallback target for the edit notification in btn_ok_Click. Its mask is closed with
        /// isCancel false whenever this view closes.
        /// </summary>
        protected IMdiWindow ownerWidgetsMdiWindow;
        /// <summary>
        /// Event platform for the current channel, fetched in SetChannelId. It stays null until a
        /// channel is set, and the notification code checks for null before using it.
        /// </summary>
        protected IEventPlatform eventPlatform;
        protected IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// Both services are read from static module properties once, when the view is built, so
        /// the view keeps whatever instances the module held at that moment.
        /// </summary>
        private readonly IGreeksService GreeksService = SpreadEditorModule.GreeksService;
        private readonly ICommonLogs commonLogs = SpreadEditorModule.CommonLogs;

        /// <summary>
        /// Shared state of the editor. It is taken from the XAML DataContext, and the view writes
        /// itself back into it as viewModel.view.
        /// </summary>
        public SpreadEditorViewModel viewModel;
        /// <summary>
        /// Guid.Empty until SetChannelId runs. OnEventPlatformMessage uses it to filter incoming
        /// messages, and ShowSymbolPicker sends it as TargetGuid so the picked symbol is routed
        /// back here.
        /// </summary>
        protected Guid channel = Guid.Empty;
        /// <summary>
        /// Full path of OrderSpread.ini, built in the constructor. LoadSpread, btn_ok_Click and
        /// SaveSpread all read or write this one file.
        /// </summary>
        private string file = "";
        private Guid from_channel = Guid.Empty;
        /// <summary>
        /// UI synchronization context captured on the thread that builds the view.
        /// OnEventPlatformMessage posts its row updates through it.
        /// </summary>
        public SynchronizationContext sync;
        /// <summary>
        /// Forwarded unchanged into the AddNewTabEventPlatformArgs sent after a save.
        /// </summary>
        private bool isAddNewTab = false;
        /// <summary>
        /// Leg letters by panel position. Its five entries set the maximum number of legs, and
        /// ExecuteOrderIndex n maps to ids[n-1].
        /// </summary>
        private string[] ids = { "A", "B", "C", "D", "E" };
        
        /// <summary>
        /// The settings file sits beside the entry executable. The editor starts with the two legs
        /// that saving requires as a minimum.
        /// </summary>
        public SpreadEditorView(IEventPlatformFactory eventPlatformFactory)
        {
            // The path comes from the entry assembly's file location, not the working directory,
            // so the INI file is found no matter where the process was started from.
            FileInfo fileInfo = new FileInfo((Assembly.GetEntryAssembly()).Location);
            file = fileInfo.Directory.FullName + "\\OrderSpread.ini";
            // Must run before the DataContext is read, because the view model is created by the
            // XAML.
            InitializeComponent();
            this.sync = SynchronizationContext.Current;
            this.eventPlatformFactory = eventPlatformFactory;
            // The "as" cast gives null if the DataContext is of another type. The handlers that
            // can fire during InitializeComponent check viewModel for null for this reason.
            this.viewModel = this.DataContext as SpreadEditorViewModel;
            this.viewModel.view = this;
            // Each call runs the full add sequence: id, open/close, execution order, side and
            // time-in-force sync.
            AddSymbolItem();
            AddSymbolItem();
            // Func.GetResource is given a fallback text that it can return when no localized
            // resource is found.
            this.text_ChaseInterval.Text = Func.GetResource("text_ChaseInterval", "追单间隔(秒)").ToString();
        }

        /// <summary>
        /// Only the stored flag is kept. Setting the same value again does nothing.
        /// </summary>
        public bool IsAddNewTab
        {
            get { return isAddNewTab; }
            set
            {
                if(isAddNewTab != value)
                {
                    isAddNewTab = value;
                }
            }
        }

        /// <summary>
        /// Returns Guid.Empty until SetChannelId has been called.
        /// </summary>
        public Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>
        /// Each new channel gets its own event platform, and the handler is subscribed to it again.
        /// </summary>
        public void SetChannelId(Guid guid)
        {
            // The channel must be stored first, because its string form is the key used to fetch
            // the platform on the next line.
            this.channel = guid;
            // The factory is asked for the platform by the channel's string form, so each channel
            // Guid gets its own platform.
            eventPlatform = eventPlatformFactory.FetchEventPlatform(channel.ToString());
            SubScribeOnEventPlatformMessage();
            Logger.Debug(this, "[SetChannelId] Guid=" + channel.ToString());
        }

        public SymbolItemView temp_SymbolItemView;

        /// <summary>
        /// Unsubscribing first keeps the handler from being attached twice.
        /// </summary>
        public void SubScribeOnEventPlatformMessage()
        {
            // The null check covers the first call, when no earlier platform has a handler
            // attached.
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        /// <summary>
        /// Handles a symbol picked in the selector for this channel. The symbol can arrive as one
        /// SymbolInfoBase or as a list, in which case only its first entry is used. It is assigned
        /// to the row that opened the picker.
        /// </summary>
        private void OnEventPlatformMessage(object obj)
        {
            // Messages of any other type give null here and are ignored.
            EventPlatformArgs args = obj as EventPlatformArgs;
            // All three conditions must hold: the message is addressed to this channel, and it
            // carries a symbol-product update.
            if (args != null && args.Guid == this.channel && args.EventPlatformChannel == EventPlatformChannelEnum.UpdateSymbolProduct)
            {
                object list = args.Args;
                // Single-symbol case. When the payload is not a SymbolInfoBase, the else branch
                // tries it as a list.
                SymbolInfoBase v = list as SymbolInfoBase;
                if (v != null)
                {
                    // Set inside the dispatcher delegate and read after Wait returns, so the check
                    // below sees the scan's result.
                    bool duplicate = false;
                    // stackPanel and its rows are UI elements, so the scan is run on the
                    // dispatcher thread. Wait blocks this handler until that scan has finished.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        foreach (SymbolItemView symbolItem in stackPanel.Children)
                        {
                            if (symbolItem.viewModel.Symbol == v.Symbol)
                            {
                                // Return ends only the delegate. The caller then sees duplicate
                                // set to true and stops before assigning the symbol.
                                viewModel.Msg = Func.GetResource("SpreadEditor.Msg6", "合约重复").ToString();
                                duplicate = true;
                                return;
                            }
                        }
                    })).Wait();
                    if (duplicate) return;
                    // The assignment is posted to the captured UI context and runs asynchronously.
                    // temp_SymbolItemView is read when the posted work runs, not when it is
                    // queued.
                    sync.Post(_ =>
                    {
                        // With no row waiting for a pick, the symbol is dropped and nothing
                        // changes.
                        if(temp_SymbolItemView != null)
                        {
                            temp_SymbolItemView.viewModel.SelectedSymbolInfo = v;
                        }
                    }, null);
                }
                else
                {
                    // List case. A payload that is neither a single symbol nor a
                    // List<SymbolInfoBase> is ignored.
                    List<SymbolInfoBase> v_list = args.Args as List<SymbolInfoBase>;
                    if (v_list != null)
                    {
                        // Every symbol in the list is collected, but only the first entry takes
                        // part in the duplicate check and the assignment.
                        List<string> arrSymbol = new List<string>();
                        foreach (var item in v_list)
                        {
                            arrSymbol.Add(item.Symbol);
                        }
                        {
                            bool duplicate = false;
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                            {
                                foreach (SymbolItemView symbolItem in stackPanel.Children)
                                {
                                    // Only the first picked symbol is compared with the symbols
                                    // already on the panel.
                                    if (symbolItem.viewModel.Symbol == arrSymbol[0])
                                    {
                                        viewModel.Msg = Func.GetResource("SpreadEditor.Msg6", "合约重复").ToString();
                                        duplicate = true;
                                        return;
                                    }
                                }
                            })).Wait();
                            if (duplicate) return;
                            sync.Post(_ =>
                            {
                                if (temp_SymbolItemView != null)
                                {
                                    // The row receives a fresh lookup by symbol from the symbol
                                    // info service, not the list entry itself. A null lookup
                                    // clears the row's selection.
                                    SymbolInfoBase symbolInfo = SpreadEditorModule.SymbolInfoService.GetSymbolInfo(arrSymbol[0]);
                                    temp_SymbolItemView.viewModel.SelectedSymbolInfo = symbolInfo;
                                }
                            }, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the handler from the current channel platform and removes all Func message
        /// registrations made for this view.
        /// </summary>
        public void Dispose()
        {
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            Func.UnRegisterAllMessage(this);
        }

        /// <summary>
        /// Empty by default. It is virtual so a derived view can supply focus behaviour.
        /// </summary>
        public virtual void SetFocus()
        {

        }

        /// <summary>
        /// When true, MdiChildClose closes only the host window's mask and not the whole window.
        /// </summary>
        public bool IsAppendContent
        {
            get;
            set;
        }

        /// <summary>
        /// Intentionally does nothing for this view.
        /// </summary>
        public void ResetState()
        {
            
        }

        /// <summary>
        /// Stores the host window. MdiChildClose, the save notifications and the picker's From
        /// field all rely on it.
        /// </summary>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        /// <summary>
        /// A non-empty Param is the Guid of an existing section and switches the editor to edit
        /// mode.
        /// </summary>
        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            // Any exception while reading the parameters is swallowed, and the view stays in
            // new-spread mode.
            try
            {
                // Only the add-new-tab form of the arguments carries Param. Other forms leave the
                // editor empty.
                OpenAddNewTabWidgetEventPlatformArgs openAddNewTabWidgetEventPlatformArgs = openWidgetEventPlatformArgs as OpenAddNewTabWidgetEventPlatformArgs;
                if (openAddNewTabWidgetEventPlatformArgs != null && !string.IsNullOrEmpty(openAddNewTabWidgetEventPlatformArgs.Param))
                {
                    string guid = openAddNewTabWidgetEventPlatformArgs.Param;
                    // Edit mode is set before the load, so whatever reacts to EditMode is already
                    // in place when the fields are filled.
                    viewModel.EditMode = true;
                    LoadSpread(guid);
                    return;
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Fills the editor from the INI section named by guid. Nothing happens if the section is
        /// absent. Any parse failure, such as a non-numeric Qty, is logged, and the panel may be
        /// left partly filled.
        /// </summary>
        private void LoadSpread(string guid)
        {
            try
            {
                // ReadSections gives the section names of the INI file, which are the spread
                // Guids. The null check covers a file with no sections.
                string[] sections = Util.ReadSections(this.file);
                // The match is exact and case-sensitive, which the Base64 keys need because they
                // mix upper and lower case.
                if (sections != null && sections.Contains(guid))
                {
                    // Setting Guid here makes btn_ok_Click reuse this section and skip the
                    // duplicate-name check.
                    viewModel.Guid = guid;
                    // Every key is read with an empty default, so a missing key looks the same as
                    // an empty one to the parsing below.
                    String Name = Util.ReadString(guid, "Name", "", this.file);
                    String SpreadSymbol = Util.ReadString(guid, "SpreadSymbol", "", this.file);
                    String Symbol = Util.ReadString(guid, "Symbol", "", this.file);
                    String Qty = Util.ReadString(guid, "Qty", "", this.file);
                    String Formula = Util.ReadString(guid, "Formula", "", this.file);
                    String DisplayFormula = Util.ReadString(guid, "DisplayFormula", "", this.file);
                    String Sliced = Util.ReadString(guid, "Sliced", "", this.file);
                    String ChaseInterval = Util.ReadString(guid, "ChaseInterval", "", this.file);
                    String ChaseTick = Util.ReadString(guid, "ChaseTick", "", this.file);
                    String Active = Util.ReadString(guid, "Active", "", this.file);
                    String FirstContractN = Util.ReadString(guid, "FirstContractN", "", this.file);
                    String EnableFirstContractMustBeN = Util.ReadString(guid, "EnableFirstContractMustBeN", "", this.file);
                    String OnlyCalc = Util.ReadString(guid, "OnlyCalc", "", this.file);
                    String Account = Util.ReadString(guid, "Account", "", this.file);
                    String TimeInForce = Util.ReadString(guid, "TimeInForce", "", this.file);
                    String FirstContractOrderTypeIndex = Util.ReadString(guid, "FirstContractOrderTypeIndex", "", this.file);
                    String NotFirstContractOrderTypeIndex = Util.ReadString(guid, "NotFirstContractOrderTypeIndex", "", this.file);
                    String Digit = Util.ReadString(guid, "Digit", "", this.file);
                    // The name is shown but locked further down, because in edit mode it also keys
                    // the duplicate check for other spreads.
                    viewModel.SpreadName = Name;
                    // The stored symbol is normalised to the lowercase ".greeks." form used when
                    // new symbols are built.
                    viewModel.SpreadSymbol = SpreadSymbol.Replace(".GREEKS.", ".greeks.");
                    if (string.IsNullOrEmpty(DisplayFormula))
                    {
                        // Older entries without DisplayFormula get one rebuilt from the stored
                        // formula. For example, "(A.Price*A.Multiplier)-B.Price" becomes "A*A-B",
                        // which becomes "A-B".
                        viewModel.Formula = Formula.Replace(".Price", "").Replace(".Multiplier", "").Replace("(", "").Replace(")", "")
                        .Replace("A*A", "A").Replace("B*B", "B").Replace("C*C", "C").Replace("D*D", "D").Replace("E*E", "E");
                    }
                    else
                    {
                        viewModel.Formula = DisplayFormula;
                    }
                    // The expanded formula is kept separately, so a save that does not rebuild it
                    // still writes the stored form.
                    viewModel.RealFormula = Formula;
                    // Only the exact text "1" counts as enabled. Any other value, including
                    // "true", is false.
                    viewModel.EnableSliced = (Sliced == "1");
                    // An empty or non-numeric interval falls back to 0.
                    int v;
                    if(int.TryParse(ChaseInterval,out v))
                    {
                        viewModel.ChaseInterval = v;
                    }
                    else
                    {
                        viewModel.ChaseInterval = 0;
                    }
                    int v2;
                    if(int.TryParse(ChaseTick, out v2))
                    {
                        viewModel.ChaseTick = v2;
                    }
                    else
                    {
                        // Missing values fall back to these defaults: interval 0, tick 1, multiple
                        // 1, order indexes 0, Digit -1.
                        viewModel.ChaseTick = 1;
                    }
                    viewModel.EnableFirstContractMustBeN = (EnableFirstContractMustBeN == "1");
                    // A missing multiple falls back to 1, while btn_reset_Click sets 0 for a new
                    // spread.
                    int fc;
                    if(int.TryParse(FirstContractN, out fc))
                    {
                        viewModel.FirstContractN = fc;
                    }
                    else
                    {
                        viewModel.FirstContractN = 1;
                    }
                    // String.Split on an empty string returns one empty element, so a missing
                    // Symbol key still produces one leg row.
                    string[] list_symbol = Symbol.Split(',');
                    string[] list_qty = Qty.Split(',');
                    string[] list_onlyCalc = OnlyCalc.Split(',');
                    string[] list_account = Account.Split(',');
                    string[] list_tif = TimeInForce.Split(',');
                    // The leg rows are rebuilt to match the stored symbol count before any row is
                    // filled.
                    stackPanel.Children.Clear();
                    // Each add also queues SetTimeInForceAndChase on the dispatcher, and that
                    // queued work runs only after this method returns.
                    for (int i = 0; i < list_symbol.Length; i++)
                    {
                        AddSymbolItem();
                    }
                    // Rows and list entries are matched by index, so list entry i fills the leg
                    // whose id is ids[i].
                    for (int i = 0; i < list_symbol.Length; i++)
                    {
                        string symbol = list_symbol[i];
                        // The rows were created just above, so index i is within the panel.
                        SymbolItemView symbolItemView = stackPanel.Children[i] as SymbolItemView;
                        // An unknown symbol leaves the row without a selection, but its quantity
                        // and account are still filled in.
                        SymbolInfoBase symbolInfo = SpreadEditorModule.SymbolInfoService.GetSymbolInfo(symbol);
                        if (symbolInfo != null)
                        {
                            symbolItemView.viewModel.SelectedSymbolInfo = symbolInfo;
                        }
                        // The sign selects the side. For example, "-2" gives side 2 with quantity
                        // 2, and "0" also gives side 2.
                        int qty = int.Parse(list_qty[i]);
                        if (qty > 0)
                        {
                            symbolItemView.viewModel.Side = 1;
                        }
                        else
                        {
                            symbolItemView.viewModel.Side = 2;
                        }
                        qty = Math.Abs(qty);
                        symbolItemView.viewModel.Qty = qty;
                        // The text box is written directly as well as the view model, so the
                        // displayed quantity matches the loaded value.
                        symbolItemView.textBox_qty.Text = qty.ToString();

                        // Shorter lists leave the remaining legs at their defaults instead of
                        // failing.
                        if (i < list_onlyCalc.Length)
                        {
                            symbolItemView.viewModel.OnlyCalc = (list_onlyCalc[i] == "1");
                        }
                        if (i < list_account.Length)
                        {
                            // The account is passed in the stored "BrokerId-AccountId" text form
                            // that btn_ok_Click writes.
                            symbolItemView.viewModel.SelectedBrokerAccount = list_account[i];
                        }
                        int v3;
                        // The length check comes first, so a shorter TimeInForce list never
                        // indexes past its end.
                        if (list_tif.Length > i && int.TryParse(list_tif[i], out v3))
                        {
                            symbolItemView.viewModel.TimeInForceIndex = v3;
                        }
                    }
                    // Active stores the execution-order index, where 0 means all legs at once and
                    // n means leg ids[n-1] goes first.
                    int ActiveValue;
                    if (int.TryParse(Active, out ActiveValue))
                    {
                        viewModel.ExecuteOrderIndex = ActiveValue;
                    }
                    else
                    {
                        viewModel.ExecuteOrderIndex = 0;
                    }
                    int FirstContractOrderTypeIndexValue;
                    if (int.TryParse(FirstContractOrderTypeIndex, out FirstContractOrderTypeIndexValue))
                    {
                        viewModel.FirstContractOrderTypeIndex = FirstContractOrderTypeIndexValue;
                    }
                    else
                    {
                        viewModel.FirstContractOrderTypeIndex = 0;
                    }
                    int NotFirstContractOrderTypeIndexValue;
                    if (int.TryParse(NotFirstContractOrderTypeIndex, out NotFirstContractOrderTypeIndexValue))
                    {
                        viewModel.NotFirstContractOrderTypeIndex = NotFirstContractOrderTypeIndexValue;
                    }
                    else
                    {
                        viewModel.NotFirstContractOrderTypeIndex = 0;
                    }
                    int DigitValue;
                    if (int.TryParse(Digit, out DigitValue))
                    {
                        viewModel.DigitIndex = DigitValue;
                    }
                    else
                    {
                        viewModel.DigitIndex = -1;
                    }
                    // In edit mode the name and the contracts are fixed. Only order settings can
                    // change.
                    textBox_name.IsEnabled = false;
                    // Each row's contract area, add and delete buttons are disabled and its search
                    // button is hidden, so no leg can be swapped, added or removed.
                    foreach (SymbolItemView symbolItem in stackPanel.Children)
                    {
                        symbolItem.stackPanel_contract.IsEnabled = false;
                        symbolItem.btn_add.IsEnabled = false;
                        symbolItem.btn_delete.IsEnabled = false;
                        symbolItem.PART_SmallSearchButton.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch(System.Exception ex)
            {
                // The exception is logged through commonLogs, and the fields filled before the
                // failure keep their values.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Any edit to the name clears the current message, and the watermark is shown only while
        /// the box is empty.
        /// </summary>
        private void textBox_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.Msg = "";
            if (string.IsNullOrEmpty(textBox_name.Text))
            {
                waterMark_name.Visibility = Visibility.Visible;
            }
            else
            {
                waterMark_name.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Besides the message and the watermark, every formula edit re-derives the leg sides at
        /// once.
        /// </summary>
        private void textBox_formula_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.Msg = "";
            if (string.IsNullOrEmpty(textBox_formula.Text))
            {
                waterMark_formula.Visibility = Visibility.Visible;
            }
            else
            {
                waterMark_formula.Visibility = Visibility.Collapsed;
            }
            ChangeSideByFormula();
        }

        /// <summary>
        /// Only typed or pasted text goes through this check. Text set in code, as LoadSpread does,
        /// is not filtered.
        /// </summary>
        private void textBox_formula_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsInputValid(e.Text))
            {
                // 如果输入不符合要求，阻止输入
                e.Handled = true;
            }
        }

        /// <summary>
        /// Derives each leg's Side from the sign in front of its first appearance in the formula,
        /// taken together with any '-' in front of an enclosing group.
        /// The formula is first stripped of spaces, digits, '*' and '/'. For example, "A-2*B"
        /// becomes "A-B", which gives A=1 and B=2, and "-A+B" gives A=2 and B=1. Only the first
        /// occurrence of a letter counts, because each flag is set only while it is still 0.
        /// </summary>
        public void ChangeSideByFormula()
        {
            // An empty formula skips the scan, and the else branch sets every leg to side 1.
            if (!string.IsNullOrEmpty(viewModel.Formula))
            {
                int A = 0;
                int B = 0;
                int C = 0;
                int D = 0;
                int E = 0;
                // Removing digits and '*' makes a coefficient invisible here, so "A-3*B" gives B
                // the same side as "A-B".
                string formula = viewModel.Formula.Replace(" ", "").Replace("1", "").Replace("2", "").Replace("3", "").Replace("4", "").Replace("5", "").Replace("6", "").Replace("7", "").Replace("8", "").Replace("9", "").Replace("0", "").Replace("*", "").Replace("/", "");
                // The scan looks one character back, so it depends on the spaces, digits, '*' and
                // '/' being removed first.
                char[] chars = formula.ToCharArray();
                // Each '(' records whether its group is negated by a '-' in front of it, so
                // "A-(B+C)" gives B=2 and C=2.
                Stack<bool> negated = new Stack<bool>();
                // The base frame stands for the top level. It is never popped, so Peek always has
                // a value.
                negated.Push(false);
                for (int i = 0; i < chars.Length; i++)
                {
                    char c = chars[i];
                    if (c == '(')
                    {
                        // A group's flag is its parent's flag flipped by a '-' just before it. For
                        // example, "A-(-B)" pushes true, and the '-' in front of B flips it back,
                        // so B=1.
                        negated.Push(negated.Peek() != (i > 0 && chars[i - 1] == '-'));
                        continue;
                    }
                    // A ')' with no open group is treated as an ordinary character, so the base
                    // frame survives.
                    if (c == ')' && negated.Count > 1)
                    {
                        negated.Pop();
                        continue;
                    }
                    // The first character has nothing before it, and the base frame is not negated
                    // there, so a letter at position 0 always gets side 1.
                    if (i == 0)
                    {
                        if (c == 'A' && A == 0)
                        {
                            A = 1;
                        }
                        else if (c == 'B' && B == 0)
                        {
                            B = 1;
                        }
                        else if (c == 'C' && C == 0)
                        {
                            C = 1;
                        }
                        else if (c == 'D' && D == 0)
                        {
                            D = 1;
                        }
                        else if (c == 'E' && E == 0)
                        {
                            E = 1;
                        }
                    }
                    else
                    {
                        char c2 = chars[i - 1];
                        // The side is sell when exactly one of "preceded by '-'" and "inside a
                        // negated group" holds. Both together cancel out.
                        if ((c2 == '-' || c2 == '/') != negated.Peek())
                        {
                            if (c == 'A' && A == 0)
                            {
                                A = 2;
                            }
                            else if (c == 'B' && B == 0)
                            {
                                B = 2;
                            }
                            else if (c == 'C' && C == 0)
                            {
                                C = 2;
                            }
                            else if (c == 'D' && D == 0)
                            {
                                D = 2;
                            }
                            else if (c == 'E' && E == 0)
                            {
                                E = 2;
                            }
                        }
                        else
                        {
                            if (c == 'A' && A == 0)
                            {
                                A = 1;
                            }
                            else if (c == 'B' && B == 0)
                            {
                                B = 1;
                            }
                            else if (c == 'C' && C == 0)
                            {
                                C = 1;
                            }
                            else if (c == 'D' && D == 0)
                            {
                                D = 1;
                            }
                            else if (c == 'E' && E == 0)
                            {
                                E = 1;
                            }
                        }
                    }
                }
                // A leg that does not appear in the formula, or an empty formula, defaults to side
                // 1.
                if (A == 0)
                {
                    A = 1;
                }
                if (B == 0)
                {
                    B = 1;
                }
                if (C == 0)
                {
                    C = 1;
                }
                if (D == 0)
                {
                    D = 1;
                }
                if (E == 0)
                {
                    E = 1;
                }
                // Sides are applied by row id, so a row's id must already match its position.
                // UpdateSymbolItemID runs before this in the add and delete paths.
                foreach (SymbolItemView symbolItem in stackPanel.Children)
                {
                    switch (symbolItem.viewModel.ID)
                    {
                        case "A":
                            symbolItem.viewModel.Side = A;
                            break;
                        case "B":
                            symbolItem.viewModel.Side = B;
                            break;
                        case "C":
                            symbolItem.viewModel.Side = C;
                            break;
                        case "D":
                            symbolItem.viewModel.Side = D;
                            break;
                        case "E":
                            symbolItem.viewModel.Side = E;
                            break;
                        default: break;
                    }
                }

            }
            else
            {
                // With no formula, every leg falls back to side 1.
                foreach (SymbolItemView symbolItem in stackPanel.Children)
                {
                    symbolItem.viewModel.Side = 1;
                }
            }
        }

        /// <summary>
        /// Every add re-runs id assignment, open/close sync, execution-order sync and side
        /// derivation, so ids stay A.. in panel order. The add button on the first row is hidden at
        /// five legs, the size of ids.
        /// </summary>
        public void AddSymbolItem()
        {
            // The new row is appended, so it always gets the next letter after the existing legs.
            stackPanel.Children.Add(new SymbolItemView());
            UpdateSymbolItemID();
            UpdateSymbolItemOpenClose();
            UpdateExecuteOrderItem();
            // Only the first row's add button is touched, because only that row's button is
            // changed here.
            if (stackPanel.Children.Count >= 5)
            {
                (stackPanel.Children[0] as SymbolItemView).btn_add.Visibility = Visibility.Collapsed;

            }
            ChangeSideByFormula();
            // Called with the default argument, so every leg's time-in-force is re-chosen, not
            // only the new one's.
            SetTimeInForceAndChase();
        }

        /// <summary>
        /// Reads Children[0] after removal, so at least one leg must remain.
        /// </summary>
        public void DeleteSymbolItem(SymbolItemView symbolItem)
        {
            // The ids of the rows after the removed one move down in the next call.
            stackPanel.Children.Remove(symbolItem);
            UpdateSymbolItemID();
            UpdateSymbolItemOpenClose();
            UpdateExecuteOrderItem();
            // Below five legs, the first row's add button is shown again.
            if (stackPanel.Children.Count < 5)
            {
                (stackPanel.Children[0] as SymbolItemView).btn_add.Visibility = Visibility.Visible;
            }
            ChangeSideByFormula();
        }

        /// <summary>
        /// A leg's id is its position in the panel. After a delete, later legs shift down. For
        /// example, deleting B turns C into B.
        /// </summary>
        public void UpdateSymbolItemID()
        {
            // Each row is also given a back reference to this view, which rows added by any path
            // need.
            foreach (SymbolItemView symbolItem in stackPanel.Children)
            {
                symbolItem.parent = this;
                // IndexOf gives the row's position in the panel, and that position becomes its
                // letter.
                symbolItem.viewModel.ID = ids[stackPanel.Children.IndexOf(symbolItem)];
            }
        }

        /// <summary>
        /// Pushes the editor-wide open/close choice down to every leg.
        /// </summary>
        public void UpdateSymbolItemOpenClose()
        {
            foreach (SymbolItemView symbolItem in stackPanel.Children)
            {
                // An OpenCloseIndex of 7 leaves each leg's own setting untouched.
                if(viewModel.OpenCloseIndex != 7)
                {
                    symbolItem.viewModel.OpenCloseIndex = viewModel.OpenCloseIndex;
                }
            }
        }

        /// <summary>
        /// Keeps the execution-order items in step with the legs. Items for removed leg ids are
        /// dropped, and items for new ids are appended. "ALL" is always kept first. The items are
        /// copied with ToList because changing Items while enumerating it would throw.
        /// </summary>
        public void UpdateExecuteOrderItem()
        {
            // First pass: drop every leg item whose tag no longer matches a current leg id.
            foreach (ComboBoxItem comboboxItem in comboBox_ExecuteOrder.Items.Cast<ComboBoxItem>().ToList())
            {
                // The "ALL" item is never removed, so index 0 stays simultaneous execution.
                if(comboboxItem.Tag.ToString() != "ALL")
                {
                    bool found = false;
                    foreach (SymbolItemView symbolItem in stackPanel.Children)
                    {
                        if (symbolItem.viewModel.ID == comboboxItem.Tag.ToString())
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found == false)
                    {
                        comboBox_ExecuteOrder.Items.Remove(comboboxItem);
                    }
                }
            }
            // Second pass: append an item for each leg id that has none. Because ids are
            // positional, a delete always removes the highest letter, so the items stay in A..
            // order.
            foreach (SymbolItemView symbolItem in stackPanel.Children)
            {
                bool found = false;
                foreach (ComboBoxItem comboboxItem in comboBox_ExecuteOrder.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (comboboxItem.Tag.ToString() == symbolItem.viewModel.ID)
                    {
                        found = true;
                        break;
                    }
                }
                if (found == false)
                {
                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                    comboBoxItem.Tag = symbolItem.viewModel.ID;
                    // The label is the leg letter followed by a localized suffix. An empty
                    // fallback gives just the letter and a space.
                    comboBoxItem.Content = symbolItem.viewModel.ID + " " + Func.GetResource("SpreadEditor.ExecuteOrder.First", "").ToString();
                    comboBox_ExecuteOrder.Items.Add(comboBoxItem);
                }
            }
            // Ids are reassigned once more after the item lists have been synced.
            UpdateSymbolItemID();
        }

        /// <summary>
        /// The order is validate, then register with the pricing service, then save and notify. The
        /// settings file is written only if EditSpread succeeds. The name duplicate check runs only
        /// for a new spread, that is, when Guid is empty.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Parallel lists filled in panel order, one entry per leg. EditSpread and SaveSpread
            // both read them by index.
            List<String> list_symbol = new List<string>();
            List<int> list_qty = new List<int>();
            List<int> list_onlyCalc = new List<int>();
            List<String> list_account = new List<string>();
            List<int> list_tif = new List<int>();
            List<int> list_chase = new List<int>();
            // A missing name stops the save before anything else is checked.
            if (string.IsNullOrEmpty(viewModel.SpreadName))
            {
                viewModel.Msg = Func.GetResource("SpreadEditor.Msg1", "价差名称有误").ToString();
                return;
            }
            // Only a new spread, one with no Guid, is checked against the names of all existing
            // sections.
            if (string.IsNullOrEmpty(viewModel.Guid))
            {
                string[] sections = Util.ReadSections(this.file);
                if (sections != null)
                {
                    foreach (string section in sections)
                    {
                        // The comparison is exact, so names that differ only in case or spacing
                        // are not treated as duplicates.
                        if (Util.ReadString(section, "Name", "", this.file) == viewModel.SpreadName)
                        {
                            viewModel.Msg = Func.GetResource("SpreadEditor.Msg5", "价差名称重复").ToString();
                            return;
                        }
                    }
                }
            }
            // An empty formula is rejected before IsFormulaValid, which would fail on it anyway.
            if (string.IsNullOrEmpty(viewModel.Formula) || !IsFormulaValid(viewModel.Formula))
            {
                viewModel.Msg = Func.GetResource("SpreadEditor.Msg2", "价差公式有误").ToString();
                return;
            }
            
            // Any leg without a symbol rejects the whole save with a contract message.
            foreach (SymbolItemView symbolItem in stackPanel.Children)
            {
                if (string.IsNullOrEmpty(symbolItem.viewModel.Symbol))
                {
                    viewModel.Msg = Func.GetResource("SpreadEditor.Msg7", "合约设定有误").ToString();
                    return;
                }
                if (!string.IsNullOrEmpty(symbolItem.viewModel.Symbol))
                {
                    list_symbol.Add(symbolItem.viewModel.Symbol);
                    int qty = symbolItem.viewModel.Qty;
                    // Side 2 is stored as a negative quantity. LoadSpread reverses this by sign.
                    if (symbolItem.viewModel.Side == 2)
                    {
                        qty = -qty;
                    }
                    list_qty.Add(qty);
                    list_onlyCalc.Add(symbolItem.viewModel.OnlyCalc ? 1 : 0);
                    // An account is required unless the leg is calculation-only. In that case an
                    // empty entry keeps the list aligned with the legs.
                    if (symbolItem.viewModel.TradingAccount != null)
                    {
                        // Stored as "BrokerId-AccountId", the form LoadSpread hands back to the
                        // row.
                        list_account.Add(symbolItem.viewModel.TradingAccount.BrokerId + "-" + symbolItem.viewModel.TradingAccount.AccountId);
                    }
                    else if (symbolItem.viewModel.OnlyCalc == true)
                    {
                        list_account.Add("");
                    }
                    else
                    {
                        viewModel.Msg = Func.GetResource("SpreadEditor.Msg8", "账号设定有误").ToString();
                        return;
                    }

                    // Time-in-force and chase values are copied from each row as
                    // SetTimeInForceAndChase last set them.
                    list_tif.Add(symbolItem.viewModel.TimeInForceIndex);
                    list_chase.Add(symbolItem.viewModel.Chase ? 1 : 0);
                }
            }
            // Fewer than two usable legs cannot form a spread.
            if (list_symbol.Count < 2)
            {
                viewModel.Msg = Func.GetResource("SpreadEditor.Msg4", "至少需要两个合约").ToString();
                return;
            }
            // Checked on the signed quantity. For example, -6 % 3 is 0, so a sold priority leg
            // also passes.
            if (viewModel.EnableFirstContractMustBeN)
            {
                // Index 0 (all legs at once) checks leg A. Otherwise the priority leg is used, for
                // example ExecuteOrderIndex 2 checks list_qty[1], leg B.
                int priorityIndex = viewModel.ExecuteOrderIndex > 0 ? viewModel.ExecuteOrderIndex - 1 : 0;
                // The zero test comes first, so the modulo never divides by zero. For example,
                // quantity 5 with multiple 2 gives 5 % 2 = 1 and is rejected.
                if (viewModel.FirstContractN == 0 || list_qty[priorityIndex] % viewModel.FirstContractN != 0)
                {
                    viewModel.Msg = Func.GetResource("SpreadEditor.Msg3", "优先合约必须是 [n] 的倍数").ToString().Replace("[n]", viewModel.FirstContractN.ToString());
                    return;
                }
            }
            if (string.IsNullOrEmpty(viewModel.Guid))
            {
                // The section key is a new Guid in Base64 with '/', '+' and '=' removed. The 16
                // bytes give 24 characters with "==" padding, so the key has at most 22
                // characters. It then becomes part of the spread symbol.
                viewModel.Guid = Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), @"[/+=]", "");
                // The symbol is built with the lowercase ".greeks." segment, the same form
                // LoadSpread normalises to.
                viewModel.SpreadSymbol = "TC.SP.Algo.greeks.SpreadTrade." + viewModel.Guid;
            }
            // When EditSpread returns false, nothing is written to the file and no notification is
            // sent.
            if (EditSpread(list_symbol, list_qty, list_onlyCalc, list_account, list_tif) == false)
            {
                return;
            }
            // Runs only after the Greeks service has accepted the definition, so the file and the
            // service hold the same spread.
            SaveSpread(list_symbol, list_qty, list_onlyCalc, list_account, list_tif, list_chase);
            {
                // The Guid is passed as Args, so the receiver can read the spread back from the
                // file.
                AddNewTabEventPlatformArgs args = new AddNewTabEventPlatformArgs(this, this.GetChannelId())
                {
                    Args = viewModel.Guid,
                    IsAddNewTab = this.IsAddNewTab,
                    AddType = 0,
                    IsMergeTab = false
                };
                args.SetChannel(EventPlatformChannelEnum.EditSpread);
                // Only one target is used: the channel platform first, then the host window, then
                // the owner window.
                if (this.eventPlatform != null)
                {
                    this.eventPlatform.Publish(args);
                }
                else if (this.mdiWindow != null)
                {
                    this.mdiWindow.SendMessage(args);
                }
                else if (this.ownerWidgetsMdiWindow != null)
                {
                    this.ownerWidgetsMdiWindow.SendMessage(args);
                }
                // The view closes only after the notifications, on the success path.
                MdiChildClose();
            }
        }

        /// <summary>
        /// Writes one INI section keyed by the spread Guid. Symbol, Qty, OnlyCalc, Account,
        /// TimeInForce and Chase are comma lists in leg order that LoadSpread splits by index. The
        /// other windows are notified only after the write, so they read the new values.
        /// </summary>
        public void SaveSpread(List<String> list_symbol, List<int> list_qty, List<int> list_onlyCalc, List<string> list_account, List<int> list_tif, List<int> list_chase)
        {
            // Each key goes to the same section in its own write, overwriting any earlier value.
            Util.WriteString(viewModel.Guid, "Name", this.viewModel.SpreadName, this.file);
            Util.WriteString(viewModel.Guid, "SpreadSymbol", this.viewModel.SpreadSymbol.ToString(), this.file);
            Util.WriteString(viewModel.Guid, "Symbol", String.Join(",", list_symbol.ToList()), this.file);
            Util.WriteString(viewModel.Guid, "Qty", String.Join(",", list_qty.ToList()), this.file);
            // SetQty and PriceType are written as fixed values and are not taken from the view
            // model.
            Util.WriteString(viewModel.Guid, "SetQty", "1", this.file);
            // RealFormula was just rebuilt by EditSpread, so the expanded form matches what was
            // registered.
            Util.WriteString(viewModel.Guid, "Formula", this.viewModel.RealFormula, this.file);
            Util.WriteString(viewModel.Guid, "DisplayFormula", this.viewModel.Formula, this.file);
            Util.WriteString(viewModel.Guid, "PriceType", "4", this.file);
            // Flags are written as "1" or "0", the form LoadSpread compares against.
            Util.WriteString(viewModel.Guid, "Sliced", (this.viewModel.EnableSliced) ? "1" : "0", this.file);
            Util.WriteString(viewModel.Guid, "ChaseInterval", this.viewModel.ChaseInterval.ToString(), this.file);
            Util.WriteString(viewModel.Guid, "ChaseTick", this.viewModel.ChaseTick.ToString(), this.file);
            Util.WriteString(viewModel.Guid, "Active", this.viewModel.ExecuteOrderIndex.ToString(), this.file);
            Util.WriteString(viewModel.Guid, "EnableFirstContractMustBeN", (this.viewModel.EnableFirstContractMustBeN) ? "1" : "0", this.file);
            Util.WriteString(viewModel.Guid, "FirstContractN", this.viewModel.FirstContractN.ToString(), this.file);
            Util.WriteString(viewModel.Guid, "OnlyCalc", String.Join(",", list_onlyCalc.ToList()), this.file);
            Util.WriteString(viewModel.Guid, "Account", String.Join(",", list_account.ToList()), this.file);
            Util.WriteString(viewModel.Guid, "TimeInForce", String.Join(",", list_tif.ToList()), this.file);
            Util.WriteString(viewModel.Guid, "Chase", String.Join(",", list_chase.ToList()), this.file);
            Util.WriteString(viewModel.Guid, "FirstContractOrderTypeIndex", this.viewModel.FirstContractOrderTypeIndex.ToString(), this.file);
            Util.WriteString(viewModel.Guid, "NotFirstContractOrderTypeIndex", this.viewModel.NotFirstContractOrderTypeIndex.ToString(), this.file);
            // Digit is written only when known. LoadSpread maps a missing value back to -1.
            if(this.viewModel.DigitIndex >= 0)
            {
                Util.WriteString(viewModel.Guid, "Digit", this.viewModel.DigitIndex.ToString(), this.file);
            }
            // Two broadcast paths carry the same Guid under the same topic name: the Func message
            // bus and the quote service topic.
            Func.SendMessage(this, MessageType.SendMessage, viewModel.Guid, "SpreadSetting_UpdateOrderSpread");
            SpreadSetting.SpreadEditorModule.QuoteService.TopicPublish("SpreadSetting_UpdateOrderSpread", 0, viewModel.Guid);
            AddNewTabEventPlatformArgs args = new AddNewTabEventPlatformArgs(this, this.channel)
            {
                Args = viewModel.Guid,
                IsAddNewTab = this.IsAddNewTab
            };
            args.SetChannel(EventPlatformChannelEnum.AddNewTab_SpreadSetting);
            // The host window comes first here, which is the reverse of the order used in
            // btn_ok_Click.
            if (this.mdiWindow != null)
            {
                this.mdiWindow.SendMessage(args);
            }
            else if(this.eventPlatform != null)
            {
                this.eventPlatform.Publish(args);
            }
        }

        /// <summary>
        /// A new spread is cleared back to two empty legs. An existing spread is reloaded from the
        /// file.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            // Any earlier message is cleared whichever branch runs.
            viewModel.Msg = "";
            // A new spread has no section to reload, so its fields are cleared.
            if (string.IsNullOrEmpty(viewModel.Guid))
            {
                viewModel.SpreadName = "";
                viewModel.Formula = "";
                viewModel.EnableSliced = false;
                viewModel.EnableFirstContractMustBeN = false;
                // The multiple is reset to 0, unlike LoadSpread's fallback of 1. btn_ok_Click
                // rejects 0 when the multiple rule is enabled.
                viewModel.FirstContractN = 0;
                
                // The rows are cleared and rebuilt, so ids, execution-order items and sides are
                // set up again from scratch.
                stackPanel.Children.Clear();
                this.AddSymbolItem();
                this.AddSymbolItem();
            }
            else
            {
                // Reloading also repeats the edit-mode locks that LoadSpread applies.
                LoadSpread(viewModel.Guid);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes with the cancel flag set. The success path in btn_ok_Click closes
            // without it.
            MdiChildClose(true);
        }

        /// <summary>
        /// An appended view closes only its mask. Any owner window's mask is always closed without
        /// cancel.
        /// </summary>
        protected void MdiChildClose(bool isCancel = false)
        {
            try
            {
                // With no host window, only the owner's mask is handled.
                if (this.mdiWindow != null)
                {
                    if (IsAppendContent)
                    {
                        this.mdiWindow.CloseMask(isCancel);
                    }
                    else
                    {
                        this.mdiWindow.CloseMdiWindow();
                    }
                }

                if (this.ownerWidgetsMdiWindow != null)
                {
                    this.ownerWidgetsMdiWindow.CloseMask(false);
                }
            }
            catch (System.Exception ex)
            {
                // Close failures are logged through Logger and not rethrown to the button handler.
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// A formula is accepted only if its parentheses balance, no two of + - * / are adjacent,
        /// and it uses only the letters of the existing legs. It also needs digits, optional unary
        /// minus and operators, and no number longer than 6 digits. For example, "A--B", ")A(" and
        /// "A-1234567" are rejected.
        /// </summary>
        private bool IsFormulaValid(string formula)
        {
            // The stack check runs only when a parenthesis is present. Formulas without any skip
            // straight to the operator check.
            if (formula.Contains('(') || formula.Contains(')'))
            {
                Stack<char> stack = new Stack<char>();
                foreach (char c in formula)
                {
                    if (c == '(')
                    {
                        stack.Push(c);
                    }
                    else if (c == ')')
                    {
                        // A ')' with no open '(' fails at once, so ")(" is rejected even though
                        // the counts match.
                        if (stack.Count > 0)
                        {
                            stack.Pop();
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                if (stack.Count != 0)
                {
                    return false;
                }
            }
            // Two operators in a row fail here, so "A*-B" is rejected even though the pattern
            // below allows a '-' after an operator.
            for (int i = 1; i < formula.Length; i++)
            {
                if (IsOperator(formula[i]) && IsOperator(formula[i - 1]))
                {
                    return false;
                }
            }
            // The letter range follows the leg count. For example, 3 legs give "A-C", so a
            // reference to "D" fails.
            string letter = string.Format("A-{0}", (char)(0x41 + stackPanel.Children.Count - 1));
            // Operands are one leg letter or a run of digits, with optional '(' before and ')'
            // after. The operator class also holds '.' and ',', so "A*1.5" matches with '.'
            // between two digit runs.
            string pattern = @"^\(*(\-?\(*([" + letter + @"]|[0-9]+)){1}(\)*[\.,\+,\-,\*,\/]\(*\-?([" + letter + @"]|[0-9]+))*\)*$";
            Regex regex = new Regex(pattern);
            bool matchesPattern = regex.IsMatch(formula);
            // Each digit run is checked on its own, so "1.5" counts as two runs of one digit.
            bool numbersFit = true;
            foreach(Match m in Regex.Matches(formula, @"\d+"))
            {
                if(m.Value.Length > 6)
                {
                    numbersFit = false;
                    break;
                }
            }
            return matchesPattern && numbersFit;
        }

        /// <summary>
        /// The input is accepted if any of its characters is in the class. Regex.IsMatch is not
        /// anchored, so pasted text is tested only for one matching character.
        /// </summary>
        private bool IsInputValid(string input)
        {
            // 0x61 is 'a', so lowercase letters for the existing legs are accepted on input as
            // well as uppercase.
            string letter = string.Format("A-{0},a-{1}", (char)(0x41 + stackPanel.Children.Count - 1), (char)(0x61 + stackPanel.Children.Count - 1));
            string pattern = @"[" + letter + @",0-9,\.,\+,\-,\*,\/,\(,\)]";
            Regex regex = new Regex(pattern);
            return regex.IsMatch(input);
        }

        /// <summary>
        /// The same four operators as the pattern, without '.' and ','.
        /// </summary>
        private bool IsOperator(char c)
        {
            return c == '+' || c == '-' || c == '*' || c == '/';
        }

        /// <summary>
        /// Builds the pricing-service definition of up to five legs A..E from parallel lists that
        /// must share the same index order. It then replaces any existing definition under the same
        /// SpreadSymbol. It returns false, and registers nothing, if any leg symbol is empty.
        /// </summary>
        public bool EditSpread(List<String> list_symbol, List<int> list_qty, List<int> list_onlyCalc, List<string> list_account, List<int> list_tif)
        {
            // A fresh definition object is built on every save, so legs removed since the last
            // save are absent from it.
            Puzzle.Predefine.Interfaces.SpreadSetting spreadSetting = new Puzzle.Predefine.Interfaces.SpreadSetting();
            spreadSetting.Symbol = this.viewModel.SpreadSymbol;
            spreadSetting.SymbolName = this.viewModel.SpreadName;
            commonLogs.Debug(this, "[EditSpread] Symbol=" + spreadSetting.Symbol);
            commonLogs.Debug(this, "[EditSpread] SymbolName=" + spreadSetting.SymbolName);

            // Expansion starts from the display formula, not the stored RealFormula, so the
            // registered formula always follows what the user typed.
            string formula = viewModel.Formula;
            string chase_id = "";
            // chase_id stays empty for simultaneous execution. In that case every leg gets a chase
            // string.
            if (viewModel.ExecuteOrderIndex > 0)
            {
                // ExecuteOrderIndex 1 to 5 maps to letters A to E.
                chase_id = ids[viewModel.ExecuteOrderIndex - 1];
            }

            // The loop index is the leg letter, so list_symbol[0] is always A. An index of 5 or
            // more matches no case and adds nothing.
            for (int i = 0; i < list_symbol.Count; i++)
            {
                String symbol = list_symbol[i];
                int qty = list_qty[i];
                int onlyCalc = list_onlyCalc[i];
                String account = list_account[i];
                int tif = list_tif[i];
                switch (i)
                {
                    case 0:
                        {
                            if (string.IsNullOrEmpty(symbol)) return false;
                            spreadSetting.SymbolA = symbol;
                            // Side comes from the sign of the stored quantity, and the multiplier
                            // is its magnitude. For example, -3 gives SideA=2 and MultiplierA=3.
                            spreadSetting.MultiplierA = Math.Abs(qty);
                            if (qty >= 0)
                            {
                                spreadSetting.SideA = 1;
                            }
                            else
                            {
                                spreadSetting.SideA = 2;
                            }
                            // Only the priority leg gets an Active value, which is
                            // FirstContractOrderTypeIndex + 1. For example, 3 (chase) gives 4.
                            if (viewModel.ExecuteOrderIndex == 1)
                            {
                                switch (viewModel.FirstContractOrderTypeIndex)
                                {
                                    case 0:
                                        spreadSetting.ActiveA = 1;
                                        break;
                                    case 1:
                                        spreadSetting.ActiveA = 2;
                                        break;
                                    case 2:
                                        spreadSetting.ActiveA = 3;
                                        break;
                                    case 3:
                                        spreadSetting.ActiveA = 4;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // A calculation-only leg takes part in the price but gets multiplier
                            // 0.
                            if (onlyCalc == 1)
                            {
                                // The multiplier is cleared after the side was set, so a
                                // calculation-only leg keeps the side from its quantity's sign.
                                spreadSetting.MultiplierA = 0;
                            }
                            // An empty account, which only calculation-only legs can have, leaves
                            // AccountA unset.
                            if (!string.IsNullOrEmpty(account))
                            {
                                spreadSetting.AccountA = account;
                            }
                            spreadSetting.TimeInForceA = tif;
                            // These chase rules match SetTimeInForceAndChase. The priority leg
                            // chases only with order type 3, and every other leg chases only with
                            // type 0.
                            if (!string.IsNullOrEmpty(chase_id))
                            {
                                if (chase_id == "A")
                                {
                                    if (viewModel.FirstContractOrderTypeIndex == 3)
                                    {
                                        // The chase string has the form tick|x|interval|L. For
                                        // example, ChaseTick 2 and ChaseInterval 5 give "2|x|5|L".
                                        spreadSetting.ChasePriceA = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                                    }
                                }
                                else
                                {
                                    if (viewModel.NotFirstContractOrderTypeIndex == 0)
                                    {
                                        spreadSetting.ChasePriceA = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                                    }
                                }
                            }
                            else
                            {
                                spreadSetting.ChasePriceA = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                            }
                            
                            // The log line includes RatioA, which this method does not set, so it
                            // shows whatever the new object holds by default.
                            commonLogs.Debug(this, string.Format("[EditSpread] SymbolA={0} AccountA={1} MultiplierA={2} SideA={3} RatioA={4} ActiveA={5} TimeInForceA={6} ChasePriceA={7}", 
                                spreadSetting.SymbolA, 
                                spreadSetting.AccountA, 
                                spreadSetting.MultiplierA, 
                                spreadSetting.SideA, 
                                spreadSetting.RatioA, 
                                spreadSetting.ActiveA,
                                spreadSetting.TimeInForceA,
                                spreadSetting.ChasePriceA));
                            // Each leg letter in the formula is expanded to "<letter>.Price". For
                            // example, "A-2*B" becomes "A.Price-2*B.Price". The sequential Replace
                            // calls cannot hit each other, because ".Price" contains none of the
                            // uppercase letters A-E.
                            string target = string.Format("{0}.Price", "A");
                            formula = formula.Replace("A", target);
                            break;
                        }
                    // Leg B repeats leg A's steps, with ExecuteOrderIndex 2 marking it as the
                    // priority leg.
                    case 1:
                        {
                            if (string.IsNullOrEmpty(symbol)) return false;
                            spreadSetting.SymbolB = symbol;
                            spreadSetting.MultiplierB = Math.Abs(qty);
                            if (qty >= 0)
                            {
                                spreadSetting.SideB = 1;
                            }
                            else
                            {
                                spreadSetting.SideB = 2;
                            }
                            if (viewModel.ExecuteOrderIndex == 2)
                            {
                                switch (viewModel.FirstContractOrderTypeIndex)
                                {
                                    case 0:
                                        spreadSetting.ActiveB = 1;
                                        break;
                                    case 1:
                                        spreadSetting.ActiveB = 2;
                                        break;
                                    case 2:
                                        spreadSetting.ActiveB = 3;
                                        break;
                                    case 3:
                                        spreadSetting.ActiveB = 4;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            if (onlyCalc == 1)
                            {
                                spreadSetting.MultiplierB = 0;
                            }
                            if (!string.IsNullOrEmpty(account))
                            {
                                spreadSetting.AccountB = account;
                            }
                            spreadSetting.TimeInForceB = tif;
                            if (!string.IsNullOrEmpty(chase_id))
                            {
                                if (chase_id == "B")
                                {
                                    if (viewModel.FirstContractOrderTypeIndex == 3)
                                    {
                                        spreadSetting.ChasePriceB = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                                    }
                                }
                                else
                                {
                                    if (viewModel.NotFirstContractOrderTypeIndex == 0)
                                    {
                                        spreadSetting.ChasePriceB = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                                    }
                                }
                            }
                            else
                            {
                                spreadSetting.ChasePriceB = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                            }
                            
                            commonLogs.Debug(this, string.Format("[EditSpread] SymbolB={0} AccountB={1} MultiplierB={2} SideB={3} RatioB={4} ActiveB={5} TimeInForceB={6} ChasePriceB={7}",
                                spreadSetting.SymbolB,
                                spreadSetting.AccountB,
                                spreadSetting.MultiplierB,
                                spreadSetting.SideB,
                                spreadSetting.RatioB,
                                spreadSetting.ActiveB,
                                spreadSetting.TimeInForceB,
                                spreadSetting.ChasePriceB));
                            string target = string.Format("{0}.Price", "B");
                            formula = formula.Replace("B", target);
                            break;
                        }
                    // Leg C repeats leg A's steps, with ExecuteOrderIndex 3 marking it as the
                    // priority leg.
                    case 2:
                        {
                            if (string.IsNullOrEmpty(symbol)) return false;
                            spreadSetting.SymbolC = symbol;
                            spreadSetting.MultiplierC = Math.Abs(qty);
                            if (qty >= 0)
                            {
                                spreadSetting.SideC = 1;
                            }
                            else
                            {
                                spreadSetting.SideC = 2;
                            }
                            if (viewModel.ExecuteOrderIndex == 3)
                            {
                                switch (viewModel.FirstContractOrderTypeIndex)
                                {
                                    case 0:
                                        spreadSetting.ActiveC = 1;
                                        break;
                                    case 1:
                                        spreadSetting.ActiveC = 2;
                                        break;
                                    case 2:
                                        spreadSetting.ActiveC = 3;
                                        break;
                                    case 3:
                                        spreadSetting.ActiveC = 4;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            if (onlyCalc == 1)
                            {
                                spreadSetting.MultiplierC = 0;
                            }
                            if (!string.IsNullOrEmpty(account))
                            {
                                spreadSetting.AccountC = account;
                            }
                            spreadSetting.TimeInForceC = tif;
                            if (!string.IsNullOrEmpty(chase_id))
                            {
                                if (chase_id == "C")
                                {
                                    if (viewModel.FirstContractOrderTypeIndex == 3)
                                    {
                                        spreadSetting.ChasePriceC = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                                    }
                                }
                                else
                                {
                                    if (viewModel.NotFirstContractOrderTypeIndex == 0)
                                    {
                                        spreadSetting.ChasePriceC = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                                    }
                                }
                            }
                            else
                            {
                                spreadSetting.ChasePriceC = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                            }
                            
                            commonLogs.Debug(this, string.Format("[EditSpread] SymbolC={0} AccountC={1} MultiplierC={2} SideC={3} RatioC={4} ActiveC={5} TimeInForceC={6} ChasePriceC={7}",
                                spreadSetting.SymbolC,
                                spreadSetting.AccountC,
                                spreadSetting.MultiplierC,
                                spreadSetting.SideC,
                                spreadSetting.RatioC,
                                spreadSetting.ActiveC,
                                spreadSetting.TimeInForceC,
                                spreadSetting.ChasePriceC));
                            string target = string.Format("{0}.Price", "C");
                            formula = formula.Replace("C", target);
                            break;
                        }
                    // Leg D repeats leg A's steps, with ExecuteOrderIndex 4 marking it as the
                    // priority leg.
                    case 3:
                        {
                            if (string.IsNullOrEmpty(symbol)) return false;
                            spreadSetting.SymbolD = symbol;
                            spreadSetting.MultiplierD = Math.Abs(qty);
                            if (qty >= 0)
                            {
                                spreadSetting.SideD = 1;
                            }
                            else
                            {
                                spreadSetting.SideD = 2;
                            }
                            if (viewModel.ExecuteOrderIndex == 4)
                            {
                                switch (viewModel.FirstContractOrderTypeIndex)
                                {
                                    case 0:
                                        spreadSetting.ActiveD = 1;
                                        break;
                                    case 1:
                                        spreadSetting.ActiveD = 2;
                                        break;
                                    case 2:
                                        spreadSetting.ActiveD = 3;
                                        break;
                                    case 3:
                                        spreadSetting.ActiveD = 4;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            if (onlyCalc == 1)
                            {
                                spreadSetting.MultiplierD = 0;
                            }
                            if (!string.IsNullOrEmpty(account))
                            {
                                spreadSetting.AccountD = account;
                            }
                            spreadSetting.TimeInForceD = tif;
                            if (!string.IsNullOrEmpty(chase_id))
                            {
                                if (chase_id == "D")
                                {
                                    if (viewModel.FirstContractOrderTypeIndex == 3)
                                    {
                                        spreadSetting.ChasePriceD = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                                    }
                                }
                                else
                                {
                                    if (viewModel.NotFirstContractOrderTypeIndex == 0)
                                    {
                                        spreadSetting.ChasePriceD = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                                    }
                                }
                            }
                            else
                            {
                                spreadSetting.ChasePriceD = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                            }
                            
                            commonLogs.Debug(this, string.Format("[EditSpread] SymbolD={0} AccountD={1} MultiplierD={2} SideD={3} RatioD={4} ActiveD={5} TimeInForceD={6} ChasePriceD={7}",
                                spreadSetting.SymbolD,
                                spreadSetting.AccountD,
                                spreadSetting.MultiplierD,
                                spreadSetting.SideD,
                                spreadSetting.RatioD,
                                spreadSetting.ActiveD,
                                spreadSetting.TimeInForceD,
                                spreadSetting.ChasePriceD));
                            string target = string.Format("{0}.Price", "D");
                            formula = formula.Replace("D", target);
                            break;
                        }
                    // Leg E repeats leg A's steps, with ExecuteOrderIndex 5 marking it as the
                    // priority leg.
                    case 4:
                        {
                            if (string.IsNullOrEmpty(symbol)) return false;
                            spreadSetting.SymbolE = symbol;
                            spreadSetting.MultiplierE = Math.Abs(qty);
                            if (qty >= 0)
                            {
                                spreadSetting.SideE = 1;
                            }
                            else
                            {
                                spreadSetting.SideE = 2;
                            }
                            if (viewModel.ExecuteOrderIndex == 5)
                            {
                                switch (viewModel.FirstContractOrderTypeIndex)
                                {
                                    case 0:
                                        spreadSetting.ActiveE = 1;
                                        break;
                                    case 1:
                                        spreadSetting.ActiveE = 2;
                                        break;
                                    case 2:
                                        spreadSetting.ActiveE = 3;
                                        break;
                                    case 3:
                                        spreadSetting.ActiveE = 4;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            if (onlyCalc == 1)
                            {
                                spreadSetting.MultiplierE = 0;
                            }
                            if (!string.IsNullOrEmpty(account))
                            {
                                spreadSetting.AccountE = account;
                            }
                            spreadSetting.TimeInForceE = tif;

                            if (!string.IsNullOrEmpty(chase_id))
                            {
                                if (chase_id == "E")
                                {
                                    if (viewModel.FirstContractOrderTypeIndex == 3)
                                    {
                                        spreadSetting.ChasePriceE = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                                    }
                                }
                                else
                                {
                                    if (viewModel.NotFirstContractOrderTypeIndex == 0)
                                    {
                                        spreadSetting.ChasePriceE = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                                    }
                                }
                            }
                            else
                            {
                                spreadSetting.ChasePriceE = viewModel.ChaseTick + "|x|" + viewModel.ChaseInterval + "|L";
                            }
                            commonLogs.Debug(this, string.Format("[EditSpread] SymbolE={0} AccountE={1} MultiplierE={2} SideE={3} RatioE={4} ActiveE={5} TimeInForceE={6} ChasePriceE={7}",
                                spreadSetting.SymbolE,
                                spreadSetting.AccountE,
                                spreadSetting.MultiplierE,
                                spreadSetting.SideE,
                                spreadSetting.RatioE,
                                spreadSetting.ActiveE,
                                spreadSetting.TimeInForceE,
                                spreadSetting.ChasePriceE));
                            string target = string.Format("{0}.Price", "E");
                            formula = formula.Replace("E", target);
                            break;
                        }
                }
            }

            // CalBidAsk, Storage and Order are fixed flags set the same way for every spread.
            spreadSetting.CalBidAsk = 1;
            // Spaces are removed after expansion, so a typed "A - B" is registered as
            // "A.Price-B.Price".
            spreadSetting.Formula = formula.Replace(" ", "");
            spreadSetting.Storage = 1;
            spreadSetting.Order = 1;

            // The expanded formula is kept as RealFormula so SaveSpread stores both this form and
            // the display form.
            viewModel.RealFormula = spreadSetting.Formula;
            commonLogs.Debug(this, "[EditSpread] CalBidAsk=" + spreadSetting.CalBidAsk.ToString());
            commonLogs.Debug(this, "[EditSpread] Order=" + spreadSetting.Order.ToString());
            commonLogs.Debug(this, "[EditSpread] Storage=" + spreadSetting.Storage.ToString());
            commonLogs.Debug(this, "[EditSpread] Formula=" + spreadSetting.Formula);

            // Removing first and then re-adding under the same symbol makes an edit replace the
            // earlier definition.
            GreeksService.RemoveSpread(this.viewModel.SpreadSymbol);
            GreeksService.EditSpread(spreadSetting);
            return true;
        }

        /// <summary>
        /// The viewModel check covers SelectionChanged firing during InitializeComponent, before
        /// the constructor assigns viewModel.
        /// </summary>
        private void comboBox_ExecuteOrder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returning early also skips the column and time-in-force updates until the view model
            // exists.
            if(viewModel == null)
            {
                return;
            }
            // The two order-type columns are shown only when a priority leg is chosen.
            if (viewModel.ExecuteOrderIndex == 0)
            {
                // Column widths of 0 hide the order-type columns without removing them from the
                // grid.
                grid_setting.ColumnDefinitions[1].Width = new GridLength(0);
                grid_setting.ColumnDefinitions[2].Width = new GridLength(0);
            }
            else
            {
                grid_setting.ColumnDefinitions[1].Width = GridLength.Auto;
                grid_setting.ColumnDefinitions[2].Width = GridLength.Auto;

            }
            // Choosing a priority leg resets the order types to chase for the priority leg and
            // chase for the other legs.
            if (viewModel.ExecuteOrderIndex > 0)
            {
                // These defaults overwrite any order types loaded from the file whenever the
                // selection changes.
                viewModel.FirstContractOrderTypeIndex = 3;
                viewModel.NotFirstContractOrderTypeIndex = 0;
            }
            // Runs after the defaults above, so the legs are re-derived from the new order types.
            SetTimeInForceAndChase();
        }

        /// <summary>
        /// Any change of the priority leg's order type re-derives every leg's time-in-force and
        /// chase flag.
        /// </summary>
        private void comboBox_FirstContractOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetTimeInForceAndChase();
        }

        /// <summary>
        /// Any change of the other legs' order type re-derives every leg's time-in-force and chase
        /// flag.
        /// </summary>
        private void comboBox_NotFirstContractOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetTimeInForceAndChase();
        }

        /// <summary>
        /// Re-derives each leg's time-in-force, chase flag and whether its time-in-force can be
        /// edited, from the execution order and the two order-type selections. Passing true for
        /// bDoNotChangeTimeInForce keeps each leg's current TimeInForceIndex and only updates Chase
        /// and EnableTimeInForce. The work is queued on the dispatcher, so it runs after the
        /// current handler returns and sees the legs as they are then.
        /// </summary>
        public void SetTimeInForceAndChase(bool bDoNotChangeTimeInForce = false)
        {
            try
            {
                // Covers calls made during InitializeComponent, before the constructor has
                // assigned the view model.
                if(viewModel == null)
                {
                    return;
                }

                // With simultaneous execution (index 0) every leg chases and prefers IOC, then
                // ROD, then FOK, whichever the leg offers first.
                if (viewModel.ExecuteOrderIndex <= 0)
                {
                    // Queued without waiting, so callers continue before the legs are updated.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        foreach (SymbolItemView symbolItem in stackPanel.Children)
                        {
                            // Refreshes the row's available time-in-force entries before the
                            // visibility checks below read them.
                            symbolItem.viewModel.GetOrderTypeMatrix(true);
                            symbolItem.viewModel.EnableTimeInForce = true;
                            if (!bDoNotChangeTimeInForce)
                            {
                                if (symbolItem.viewModel.IOCVisibility == Visibility.Visible)
                                {
                                    // Index 2 is the IOC entry, 1 the ROD entry and 3 the FOK
                                    // entry, matching the visibility each one is chosen by.
                                    symbolItem.viewModel.TimeInForceIndex = 2;
                                }
                                else if(symbolItem.viewModel.RODVisibility == Visibility.Visible)
                                {
                                    symbolItem.viewModel.TimeInForceIndex = 1;
                                }
                                else if (symbolItem.viewModel.FOKVisibility == Visibility.Visible)
                                {
                                    symbolItem.viewModel.TimeInForceIndex = 3;
                                }
                            }
                            symbolItem.viewModel.Chase = true;
                            symbolItem.viewModel.EnableTimeInForce = true;
                        }
                    }));
                    return;
                }
                // A non-zero ExecuteOrderIndex n names leg ids[n-1] as the priority leg. For
                // example, 2 selects "B". This works only because the execution-order items after
                // "ALL" are kept in leg order A..E.
                string id = ids[viewModel.ExecuteOrderIndex - 1];
                // The id is computed outside the delegate, so the queued work uses the priority
                // leg chosen when the call was made.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    foreach (SymbolItemView symbolItem in stackPanel.Children)
                    {
                        // Refreshed for every leg, priority or not, before any visibility is
                        // checked.
                        symbolItem.viewModel.GetOrderTypeMatrix(true);
                        // The match is by id, so the priority leg is found by its current letter,
                        // not by its position in the loop.
                        if (symbolItem.viewModel.ID == id)
                        {
                            // Priority-leg order types 0 and 1 prefer ROD and lock the
                            // time-in-force without chasing. Type 2 prefers IOC and stays editable
                            // without chasing. Type 3 prefers IOC and chases.
                            if (viewModel.FirstContractOrderTypeIndex == 0)
                            {
                                if (!bDoNotChangeTimeInForce)
                                {
                                    if (symbolItem.viewModel.RODVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 1;
                                    }
                                    else if (symbolItem.viewModel.IOCVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 2;
                                    }
                                    else if (symbolItem.viewModel.FOKVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 3;
                                    }
                                }
                                symbolItem.viewModel.Chase = false;
                                symbolItem.viewModel.EnableTimeInForce = false;
                            }
                            else if (viewModel.FirstContractOrderTypeIndex == 1)
                            {
                                if (!bDoNotChangeTimeInForce)
                                {
                                    if (symbolItem.viewModel.RODVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 1;
                                    }
                                    else if (symbolItem.viewModel.IOCVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 2;
                                    }
                                    else if (symbolItem.viewModel.FOKVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 3;
                                    }
                                }
                                symbolItem.viewModel.Chase = false;
                                symbolItem.viewModel.EnableTimeInForce = false;
                            }
                            else if (viewModel.FirstContractOrderTypeIndex == 2)
                            {
                                if (!bDoNotChangeTimeInForce)
                                {
                                    if (symbolItem.viewModel.IOCVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 2;
                                    }
                                    else if (symbolItem.viewModel.RODVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 1;
                                    }
                                    else if (symbolItem.viewModel.FOKVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 3;
                                    }
                                }
                                symbolItem.viewModel.Chase = false;
                                symbolItem.viewModel.EnableTimeInForce = true;
                            }
                            else if (viewModel.FirstContractOrderTypeIndex == 3)
                            {
                                if (!bDoNotChangeTimeInForce)
                                {
                                    if (symbolItem.viewModel.IOCVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 2;
                                    }
                                    else if (symbolItem.viewModel.RODVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 1;
                                    }
                                    else if (symbolItem.viewModel.FOKVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 3;
                                    }
                                }
                                symbolItem.viewModel.Chase = true;
                                symbolItem.viewModel.EnableTimeInForce = true;
                            }
                        }
                        else
                        {
                            // Other legs with type 0 chase and prefer IOC. Type 2 prefers ROD and
                            // locks the time-in-force. Type 1 leaves the leg's settings as they
                            // are.
                            if (viewModel.NotFirstContractOrderTypeIndex == 0)
                            {
                                if (!bDoNotChangeTimeInForce)
                                {
                                    if (symbolItem.viewModel.IOCVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 2;
                                    }
                                    else if (symbolItem.viewModel.RODVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 1;
                                    }
                                    else if (symbolItem.viewModel.FOKVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 3;
                                    }
                                }
                                symbolItem.viewModel.Chase = true;
                                symbolItem.viewModel.EnableTimeInForce = true;
                            }
                            else if (viewModel.NotFirstContractOrderTypeIndex == 2)
                            {
                                if (!bDoNotChangeTimeInForce)
                                {
                                    if (symbolItem.viewModel.RODVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 1;
                                    }
                                    else if (symbolItem.viewModel.IOCVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 2;
                                    }
                                    else if (symbolItem.viewModel.FOKVisibility == Visibility.Visible)
                                    {
                                        symbolItem.viewModel.TimeInForceIndex = 3;
                                    }
                                }
                                symbolItem.viewModel.Chase = false;
                                symbolItem.viewModel.EnableTimeInForce = false;
                            }
                        }

                    }
                }));
            }
            catch(System.Exception ex)
            {
                // Only failures before the work is queued land here. Exceptions inside the queued
                // delegate are raised on the dispatcher.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Opens the symbol selector when symbol classifications exist, and the product selector
        /// otherwise. TargetGuid routes the picked symbol back to this channel.
        /// </summary>
        public void ShowSymbolPicker()
        {
            // The arguments carry this view's channel, which the picker passes back as the message
            // Guid.
            OpenAddNewTabWidgetEventPlatformArgs symbolSelectorOpenWidgetEventPlatformArgs = new OpenAddNewTabWidgetEventPlatformArgs(this, this.channel);
            symbolSelectorOpenWidgetEventPlatformArgs.SetChannel(EventPlatformChannelEnum.OpenWidget);
            // An empty classification list for "SYMSELECT" switches to the product selector.
            if (string.IsNullOrEmpty(SpreadEditorModule.QuoteService.GetSymbolClassifications("SYMSELECT", "", "", "", "")))
            {
                symbolSelectorOpenWidgetEventPlatformArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.ProductSelector;
            }
            else
            {
                symbolSelectorOpenWidgetEventPlatformArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.SymbolSelector;
            }
            // The picker opens topmost and not as a new tab, and is tied to this view's host
            // window.
            symbolSelectorOpenWidgetEventPlatformArgs.IsAddNewTab = false;
            symbolSelectorOpenWidgetEventPlatformArgs.IsTopmost = true;
            symbolSelectorOpenWidgetEventPlatformArgs.From = this.MdiWindow;
            // Compact JSON. TargetGuid is the channel that OnEventPlatformMessage compares
            // incoming picks against.
            symbolSelectorOpenWidgetEventPlatformArgs.Param = new JObject()
            {
                { "SymbolPickerEnableSynU", 0 },
                { "SelectMode", 0 },
                { "TargetGuid", this.channel.ToString() },
            }.ToString(Newtonsoft.Json.Formatting.None);
            // Published on the shared OpenWidget platform, not on this view's channel platform.
            eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.OpenWidget).Publish(symbolSelectorOpenWidgetEventPlatformArgs);

        }

        /// <summary>
        /// The chase-interval column is shown only while at least one leg uses TimeInForceIndex 1.
        /// </summary>
        public void SetChaseIntervalVisibilityByTimeInForce()
        {
            // TimeInForceIndex 1 is the ROD entry that SetTimeInForceAndChase assigns.
            bool anyChasing = false;
            foreach (SymbolItemView symbolItem in stackPanel.Children)
            {
                if(symbolItem.viewModel.TimeInForceIndex == 1)
                {
                    anyChasing = true;
                    break;
                }
            }
            if(anyChasing == true)
            {
                viewModel.ChaseIntervalVisibility = Visibility.Visible;
                // The view model flag changes at once, while the column width change is queued on
                // the dispatcher.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    // 100 is a fixed pixel width for the shown chase-interval column.
                    col_ChaseInterval.Width = new GridLength(100);
                }));
            }
            else
            {
                viewModel.ChaseIntervalVisibility = Visibility.Collapsed;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    col_ChaseInterval.Width = new GridLength(0);
                }));
            }
        }

        /// <summary>
        /// DigitIndex is the largest number of decimals among the leg tick sizes. For example,
        /// 0.005 and 0.2 give 3. A tick size without '.' adds nothing.
        /// </summary>
        public void SetDigit()
        {
            // Starts at 0, so a panel with no selected symbols sets DigitIndex to 0, not the -1
            // that LoadSpread uses for a missing value.
            int digits = 0;
            foreach (SymbolItemView symbolItem in stackPanel.Children)
            {
                if (symbolItem.viewModel.SelectedSymbolInfo != null)
                {
                    string tickSize = symbolItem.viewModel.SelectedSymbolInfo.TickSize.ToString();
                    // Only a '.' after the first character counts. The decimals are the characters
                    // that follow it.
                    if (tickSize.IndexOf('.') > 0)
                    {
                        string decimals = tickSize.Substring(tickSize.IndexOf('.') + 1);
                        digits = Math.Max(digits, decimals.Length);
                    }
                }
            }
            // The check lets this run safely before the constructor has assigned the view model.
            if(viewModel != null)
            {
                viewModel.DigitIndex = digits;
            }
        }
    }
}
