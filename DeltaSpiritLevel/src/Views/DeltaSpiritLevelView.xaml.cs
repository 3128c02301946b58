/*
 * Code-behind for an option-chain widget. It shows price, call and put grids side by side, plus
 * single-row PL, greeks and underlying grids, all bound to collections on the
 * DeltaSpiritLevelViewModel taken from the XAML DataContext. Symbol selections arrive through
 * OnEventPlatformMessage and SetNewTabParameter, and saved layout arrives through
 * SetSettingString; each sets the view model's class type and exchange, then posts UI updates
 * through the captured SynchronizationContext. Column visibility and order are saved to an INI
 * file and restored from it, and framework messages let every open instance reload them after one
 * changes. The price, call and put grids scroll together, with vertical offsets copied and
 * horizontal offsets mirrored, and the put column order kept as the mirror image of the call
 * order.
 */
using DeltaSpiritLevel.ViewModels;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TCoreAPI;
using System.Windows.Threading;

namespace DeltaSpiritLevel.Views
{

    public partial class DeltaSpiritLevelView : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// UI-thread SynchronizationContext captured in the constructor. Callbacks in this class
        /// Post through it so that combo box, scroll and view-model changes run on the thread that
        /// owns the controls, after the current handler has returned.
        /// </summary>
        public SynchronizationContext sync;

        /// <summary>
        /// View model taken from the XAML DataContext. The view and the view model reference each
        /// other, because the constructor sets viewModel.view to this view.
        /// </summary>
        public DeltaSpiritLevelViewModel viewModel;

        private static readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = DeltaSpiritLevelModule.CommonLogs;

        /// <summary>
        /// Number of strikes chosen in comboBox_strike; -1 stands for the entry tagged "All". The
        /// default of 3 is also the fallback when a saved setting carries no positive count, and
        /// GetSettingString writes this value back out.
        /// </summary>
        public int m_show_strike_count = 3;

        /// <summary>
        /// INI file that holds column layout, the order-confirm flag and the PRIADJ flag. Every
        /// instance uses the same path, so what one view writes is what the others read on their
        /// next restore.
        /// </summary>
        public string m_strFile = Prop.AppRootPath + "UserSetting.ini";

        private Puzzle.Interfaces.Infrastructure.IEventPlatform eventPlatformSymbolSelected;

        private Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory;

        private ScrollViewer scrollViewer_Price;

        private ScrollViewer scrollViewer_C;

        private ScrollViewer scrollViewer_P;

        /// <summary>
        /// Counts the delayed retries scheduled by GetScrollViewers; no retry is scheduled once it
        /// reaches 3.
        /// </summary>
        private int error_count;

        /// <summary>
        /// Codes restored by SetSettingString. The stored exchange is selected in the exchange
        /// combo only when all three codes are non-empty.
        /// </summary>
        public string m_classType_code = "";

        public string m_exchange_code = "";

        public string m_month = "";

        private ScrollViewer scrollViewer_PL;

        private ScrollViewer scrollViewer_greeks;

        private ScrollViewer scrollViewer_underlying;

        /// <summary>
        /// Static brushes built once from hex colour strings and shared by every instance.
        /// </summary>
        public static SolidColorBrush brush1 = new BrushConverter().ConvertFromString("#E8A420") as SolidColorBrush;

        public static SolidColorBrush brush2 = new BrushConverter().ConvertFromString("#009FE8") as SolidColorBrush;

        /// <summary>
        /// Last raw string passed to SetSettingString. GetSettingString returns it unchanged when
        /// the current selection is too incomplete to serialize, so a restored layout is not lost
        /// by a save made before the selection is filled in.
        /// </summary>
        private string m_setting = "";

        /// <summary>
        /// Guards the one-time setup in SimpleSymbolWidget_Loaded, because Loaded can fire again
        /// whenever the control is re-attached to the visual tree.
        /// </summary>
        private bool bFirstLoaded = true;

        /// <summary>
        /// Maps each synchronized ScrollViewer to its group name. All three viewers of one view use
        /// "group" plus this instance's hash code, so they form a single group. Scroll looks up the
        /// viewer that moved in this dictionary.
        /// </summary>
        private Dictionary<ScrollViewer, string> scrollViewers = new Dictionary<ScrollViewer, string>();

        /// <summary>
        /// Last offsets per group, written by Scroll each time a grouped viewer moves.
        /// </summary>
        private Dictionary<string, double> horizontalScrollOffsets = new Dictionary<string, double>();

        private Dictionary<string, double> verticalScrollOffsets = new Dictionary<string, double>();

        /// <summary>
        /// Detail dialog, reused while it stays loaded; grid_detail_MouseLeftButtonUp builds a new
        /// one after it has been closed.
        /// </summary>
        private DetailWindowView detail_win;

        /// <summary>
        /// Column-setting dialogs, one per grid, each reused while loaded. The dialog behind
        /// win_call also governs the put grid through the Call message.
        /// </summary>
        public ColumnSettingWindow win_pl;

        public ColumnSettingWindow win_greeks;

        public ColumnSettingWindow win_underlying;

        public ColumnSettingWindow win_call;

        /// <summary>
        /// Items handed to the MDI window's settings menu. SetSettingItem fills the list once and
        /// passes the same list again on every Loaded.
        /// </summary>
        private List<object> list_menuItem = new List<object>();

        /// <summary>
        /// Public so that OnFrameworkMessageEx can resync its check mark after any instance changes
        /// the confirm-window flag.
        /// </summary>
        public MenuItem item_showOrderConfirm = new MenuItem();

        /// <summary>
        /// Wires the grids to the view model's collections, restores the saved column layout, reads
        /// the PRIADJ flag and registers for framework messages before the control is first shown.
        /// </summary>
        public DeltaSpiritLevelView(Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory, Puzzle.Predefine.Interfaces.Services.IGobalSetting gobalSetting)
        {
            this.InitializeComponent();
            // Must be captured here, on the thread creating the control, because later Post calls
            // come from handlers and from a background retry thread.
            this.sync = SynchronizationContext.Current;
            // DeltaDisplayType 1 sets the static Common.delta_multiple to one. That static is
            // shared, so the change affects every user of Common and not only this view.
            if (gobalSetting.DeltaDisplayType == 1)
            {
                Common.delta_multiple = decimal.One;
            }
            // The instance is created by InitializeComponent from the XAML DataContext, so
            // InitializeComponent must run first. The `as` cast yields null for any other
            // DataContext type, and the assignments that follow would then throw.
            this.viewModel = (base.DataContext as DeltaSpiritLevelViewModel);
            // gobalSetting is static on the view model, so the setting passed to the most recently
            // constructed view is the one every view model sees.
            DeltaSpiritLevelViewModel.gobalSetting = gobalSetting;
            this.viewModel.view = this;
            this.viewModel.SetService();
            // The PL, greeks and underlying grids each show exactly one row object created here.
            // Other methods index underlyingDatas[0] and depend on that row existing.
            this.dataGrid_PL.ItemsSource = this.viewModel.plDatas;
            this.viewModel.plDatas.Add(new PLData(this.viewModel));
            this.dataGrid_greeks.ItemsSource = this.viewModel.greeksDatas;
            this.viewModel.greeksDatas.Add(new GreeksData(this.viewModel));
            this.dataGrid_underlying.ItemsSource = this.viewModel.underlyingDatas;
            this.viewModel.underlyingDatas.Add(new UnderlyingData(this.viewModel));
            // The price, call and put collections are bound while still empty and are filled by
            // the view model later.
            this.dataGrid_Price.ItemsSource = this.viewModel.priceDatas;
            this.dataGrid_Call.ItemsSource = this.viewModel.optionDatas_call;
            this.dataGrid_Put.ItemsSource = this.viewModel.optionDatas_put;
            // Restoring the layout before the first Loaded means the grids first appear with their
            // saved visibility and order.
            RestoreColumnSetting();
            // The flag is read from the OptionChains section and defaults to "1" when the key is
            // missing. Item_Click writes the same section and key.
            string ShowSetPRIADJ = Util.ReadString("OptionChains", "ShowSetPRIADJ", "1", this.m_strFile, "utf-8");
            this.viewModel.ShowSetPRIADJ = (ShowSetPRIADJ == "1");
            // The four show/hide groups carry this instance's hash code, so a column dialog opened
            // from one view only reaches that view. The two groups without the suffix are received
            // by every registered instance and act as broadcasts.
            Func.RegisterMessage(this, "DeltaSpiritLevel_ChangeColumnShowHide_PL" + base.GetHashCode());
            Func.RegisterMessage(this, "DeltaSpiritLevel_ChangeColumnShowHide_Greeks" + base.GetHashCode());
            Func.RegisterMessage(this, "DeltaSpiritLevel_ChangeColumnShowHide_Underlying" + base.GetHashCode());
            Func.RegisterMessage(this, "DeltaSpiritLevel_ChangeColumnShowHide_Call" + base.GetHashCode());
            Func.RegisterMessage(this, "DeltaSpiritLevel_RestoreColumnSetting");
            Func.RegisterMessage(this, "DeltaSpiritLevel_ChangeShowOrderConfirmWindow");
            // Tooltip text comes from the resource table; the second argument is the text used
            // when the key is not found.
            this.border_option_qty.ToolTip = Func.GetResource("DeltaSpiritLevel.OptionQty.ToolTip", "Call净持仓|Put净持仓").ToString();
            this.border_underlying_qty.ToolTip = Func.GetResource("DeltaSpiritLevel.UnderlyingQty.ToolTip", "多头持仓|空头持仓").ToString();
        }

        /// <summary>
        /// Handles SymbolSelected messages on this widget's own channel whose Args is a list of
        /// ClassTypeInfo. For a plain selection, or for an add-new-tab request while nothing is
        /// selected yet, the first entry becomes this view's class type and exchange and each later
        /// entry opens in a new MDI tab. For an add-new-tab request on a view that already shows
        /// something, every entry opens in a tab and only the first passes true as the third AddTab
        /// argument. Errors are logged and swallowed.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
                // Messages for other channels or other event types are ignored, as are Args that
                // are not a list of ClassTypeInfo.
                if (eventPlatformArgs != null && eventPlatformArgs.Guid == this.channel && eventPlatformArgs.EventPlatformChannel == EventPlatformChannelEnum.SymbolSelected)
                {
                    AddNewTabEventPlatformArgs addNewTabEventPlatformArgs = eventPlatformArgs as AddNewTabEventPlatformArgs;
                    if (addNewTabEventPlatformArgs != null && addNewTabEventPlatformArgs.IsAddNewTab)
                    {
                        IList<ClassTypeInfo> classTypes = eventPlatformArgs.Args as IList<ClassTypeInfo>;
                        if (classTypes != null)
                        {
                            for (int i = 0; i < classTypes.Count; i++)
                            {
                                ClassTypeInfo tag = classTypes[i];
                                // After the first entry is taken, SelectedClassType is no longer
                                // null, so the remaining entries of the same list fall through to
                                // the else branch below and open as tabs with false.
                                if (this.viewModel.SelectedClassType == null)
                                {
                                    if (classTypes.IndexOf(tag) == 0)
                                    {
                                        this.viewModel.SelectedClassType = tag;
                                        this.viewModel.SelectedExchnage = tag.ExchangeInfo;
                                        Logger.Debug(this, "[OnEventPlatformMessage] 1 SelectedExchnage=" + ((this.viewModel.SelectedExchnage == null) ? null : this.viewModel.SelectedExchnage.ToString()));
                                        Logger.Debug(this, "1 GetExchangeList");
                                        // GetExchangeList rebuilds ListExchange. The index lookup
                                        // is posted afterwards, so it runs on the UI thread once
                                        // this handler has finished.
                                        this.viewModel.GetExchangeList();
                                        // Selects the exchange combo entry whose ExchangeInfo code
                                        // equals the newly selected exchange. If no entry matches,
                                        // ExchangeIndex keeps its previous value.
                                        this.sync.Post(delegate (object _)
                                        {
                                            foreach (ComboBoxItem item in this.viewModel.ListExchange)
                                            {
                                                if ((item.Tag as ExchangeInfo).Code == this.viewModel.SelectedExchnage.Code)
                                                {
                                                    this.viewModel.ExchangeIndex = this.viewModel.ListExchange.IndexOf(item);
                                                    break;
                                                }
                                            }
                                        }, null);
                                    }
                                    else
                                    {
                                        if (i != 0)
                                        {
                                            mdiWindow.AddTab(tag, tag.Name, false);
                                        }
                                        else
                                        {
                                            mdiWindow.AddTab(tag, tag.Name, true);
                                        }
                                    }
                                }
                                else
                                {
                                    // This view already shows a class type, so every entry opens
                                    // as a new tab and only the first passes true as the third
                                    // argument.
                                    if (i == 0)
                                    {
                                        mdiWindow.AddTab(tag, tag.Name, true);
                                    }
                                    else
                                    {
                                        mdiWindow.AddTab(tag, tag.Name, false);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Plain selection: the first entry replaces this view's class type and
                        // exchange, and the rest open as new tabs.
                        IList<ClassTypeInfo> classTypes = eventPlatformArgs.Args as IList<ClassTypeInfo>;
                        if (classTypes != null)
                        {
                            for (int j = 0; j < classTypes.Count; j++)
                            {
                                ClassTypeInfo tag = classTypes[j];
                                // IndexOf returns the position of the first equal entry, so a
                                // later duplicate of the first entry is also treated as first and
                                // selected again instead of opening a tab.
                                if (classTypes.IndexOf(tag) == 0)
                                {
                                    this.viewModel.SelectedClassType = tag;
                                    this.viewModel.SelectedExchnage = tag.ExchangeInfo;
                                    Logger.Debug(this, "[OnEventPlatformMessage] 2 SelectedExchnage=" + ((this.viewModel.SelectedExchnage == null) ? null : this.viewModel.SelectedExchnage.ToString()));
                                    Logger.Debug(this, "2 GetExchangeList");
                                    this.viewModel.GetExchangeList();
                                    this.sync.Post(delegate (object _)
                                    {
                                        foreach (ComboBoxItem item in this.viewModel.ListExchange)
                                        {
                                            if ((item.Tag as ExchangeInfo).Code == this.viewModel.SelectedExchnage.Code)
                                            {
                                                this.viewModel.ExchangeIndex = this.viewModel.ListExchange.IndexOf(item);
                                                break;
                                            }
                                        }
                                    }, null);
                                }
                                else
                                {
                                    mdiWindow.AddTab(tag, tag.Name, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Restores a layout string in the JSON form written by GetSettingString, for example
        /// {"ClassType":"A","Exchange":"B","Month":"C","ShowStrikeCount":"5"}. The raw text is
        /// stored in m_setting before parsing, so it is kept even if parsing fails. Text that is
        /// not a JSON object makes jobject null, and the resulting exception is logged. Both UI
        /// updates are posted through sync and run later on the UI thread.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                commonLogs.Debug(this, "[SetSettingString] setting=" + setting);
                this.m_setting = setting;
                // Remains 0 when the key is missing or is not an integer, because TryParse writes
                // 0 on failure. A value of 0 later falls back to m_show_strike_count.
                int ShowStrikeCount = 0;
                JObject jobject = JsonConvert.DeserializeObject(setting) as JObject;
                if (jobject["ClassType"] != null)
                {
                    this.m_classType_code = jobject["ClassType"].ToString();
                }
                if (jobject["Exchange"] != null)
                {
                    this.m_exchange_code = jobject["Exchange"].ToString();
                }
                if (jobject["Month"] != null)
                {
                    this.m_month = jobject["Month"].ToString();
                }
                if (jobject["ShowStrikeCount"] != null)
                {
                    int.TryParse(jobject["ShowStrikeCount"].ToString(), out ShowStrikeCount);
                }
                // The stored exchange is selected only when all three codes are present, by
                // comparing the stored code with each ListExchange item's ExchangeInfo code.
                if (!string.IsNullOrEmpty(this.m_exchange_code) && !string.IsNullOrEmpty(this.m_classType_code) && !string.IsNullOrEmpty(this.m_month))
                {
                    this.sync.Post(delegate (object _)
                    {
                        foreach (ComboBoxItem item in this.viewModel.ListExchange)
                        {
                            if ((item.Tag as ExchangeInfo).Code == this.m_exchange_code)
                            {
                                this.viewModel.ExchangeIndex = this.viewModel.ListExchange.IndexOf(item);
                                break;
                            }
                        }
                    }, null);
                }
                // The strike selection is posted even when the codes are incomplete, so a saved
                // count alone is still restored.
                this.sync.Post(delegate (object _)
                {
                    try
                    {
                        // -1 is the value GetSettingString stores after the "All" entry was
                        // chosen, so it maps back to the item tagged "All".
                        if (ShowStrikeCount == -1)
                        {
                            // Removing and then re-adding the handler leaves exactly one
                            // subscription before SelectedItem changes. The new selection
                            // therefore goes through comboBox_strike_SelectionChanged, which
                            // updates m_show_strike_count and the view model.
                            this.comboBox_strike.SelectionChanged -= this.comboBox_strike_SelectionChanged;
                            this.comboBox_strike.SelectionChanged += this.comboBox_strike_SelectionChanged;
                            foreach (object item in this.comboBox_strike.Items)
                            {
                                ComboBoxItem comboBoxItem = (ComboBoxItem)item;
                                if (comboBoxItem.Tag.ToString() == "All")
                                {
                                    this.comboBox_strike.SelectedItem = comboBoxItem;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Zero, and negatives other than -1, fall back to the current count.
                            // For example, a missing key gives 0, which becomes 3 by default, and
                            // the item tagged "3" is selected.
                            if (ShowStrikeCount <= 0)
                            {
                                ShowStrikeCount = this.m_show_strike_count;
                            }
                            this.comboBox_strike.SelectionChanged -= this.comboBox_strike_SelectionChanged;
                            this.comboBox_strike.SelectionChanged += this.comboBox_strike_SelectionChanged;
                            foreach (object item in this.comboBox_strike.Items)
                            {
                                ComboBoxItem comboBoxItem = (ComboBoxItem)item;
                                // Items are matched by their Tag text, so a count with no matching
                                // item leaves the selection unchanged.
                                if (comboBoxItem.Tag.ToString() == ShowStrikeCount.ToString())
                                {
                                    this.comboBox_strike.SelectedItem = comboBoxItem;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(this, ex);
                    }
                }, null);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Serializes the current selection as compact JSON with Tag, ShowStrikeCount, ClassType,
        /// Exchange and Month. The JSON is returned only when both a class type and an exchange are
        /// selected; otherwise the last string given to SetSettingString is returned, or an empty
        /// string if there was none. An exception, such as one from a null Tag on the base widget,
        /// is logged and also produces an empty string.
        /// </summary>
        public override string GetSettingString()
        {
            string result = "";
            try
            {
                JObject jobject = new JObject();
                jobject["Tag"] = base.Tag.ToString();
                // Stored as text; -1 stands for the "All" entry and SetSettingString reads it back
                // in that form.
                jobject["ShowStrikeCount"] = this.m_show_strike_count.ToString();
                if (this.viewModel.SelectedClassType != null)
                {
                    jobject["ClassType"] = this.viewModel.SelectedClassType.Code;
                    if (this.viewModel.SelectedExchnage != null)
                    {
                        jobject["Exchange"] = this.viewModel.SelectedExchnage.Code;
                        if (this.viewModel.SelectedExchnage != null)
                        {
                            jobject["Month"] = this.viewModel.SelectedMonth;
                            result = jobject.ToString(Formatting.None, new JsonConverter[0]);
                        }
                    }
                }
                // The fallback applies only when no JSON was built above, so a complete current
                // selection always wins over the stored string.
                if (string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(this.m_setting))
                {
                    result = this.m_setting;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
            return result;
        }

        /// <summary>
        /// Opens this view for the class type passed when a new tab is created. It selects the
        /// class type and its exchange on the view model, refreshes the exchange list, and posts
        /// the combo index update to the UI thread. A parameter of any other type is ignored.
        /// </summary>
        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
            try
            {
                ClassTypeInfo classTypeInfo = parameter as ClassTypeInfo;
                if (classTypeInfo != null)
                {
                    this.viewModel.SelectedClassType = classTypeInfo;
                    this.viewModel.SelectedExchnage = classTypeInfo.ExchangeInfo;
                    Logger.Debug(this, "[SetNewTabParameter] 2 SelectedExchnage=" + ((this.viewModel.SelectedExchnage == null) ? null : this.viewModel.SelectedExchnage.ToString()));
                    Logger.Debug(this, "4 GetExchangeList");
                    this.viewModel.GetExchangeList();
                    // Unlike the posts in OnEventPlatformMessage, this one catches and logs its
                    // own exceptions, for example a null exchange or an item whose Tag is not an
                    // ExchangeInfo.
                    this.sync.Post(delegate (object _)
                    {
                        try
                        {
                            foreach (ComboBoxItem item in this.viewModel.ListExchange)
                            {
                                if ((item.Tag as ExchangeInfo).Code == this.viewModel.SelectedExchnage.Code)
                                {
                                    this.viewModel.ExchangeIndex = this.viewModel.ListExchange.IndexOf(item);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(this, ex);
                        }
                    }, null);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.ExpectDelta = 10000000000L;
        }

        /// <summary>
        /// Runs on every Loaded. Scroll viewers are looked up again (GetScrollViewers only fills
        /// the ones still missing) and the settings menu is handed to the MDI window again. The
        /// dial spokes, the initial call/put scroll and the strike combo subscription are set up
        /// only the first time.
        /// </summary>
        private void SimpleSymbolWidget_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.GetScrollViewers();
                if (this.bFirstLoaded)
                {
                    this.bFirstLoaded = false;
                    // Spokes are inserted just before text_delta in the canvas, so they are drawn
                    // underneath it. Each insert at the same index pushes the previously inserted
                    // spokes after it.
                    int Index = this.canvas.Children.IndexOf(this.text_delta);
                    // Draws 61 spokes, for i from -10 to 50, in 4.5° steps from -45° to 225°, a
                    // 270° fan. Each spoke is the 95-unit segment from (75,93) to (-20,93),
                    // rotated about its start point (75,93), so all spokes share that centre. For
                    // example, i = 20 gives 90°, which turns the leftward segment clockwise until
                    // it points straight up.
                    for (int i = -10; i <= 50; i++)
                    {
                        Path path = new Path();
                        // The stroke comes from the DataGridBG resource; if that resource is not a
                        // SolidColorBrush, the `as` cast leaves the spokes without a stroke.
                        path.Stroke = (Func.GetResource("DataGridBG", null) as SolidColorBrush);
                        path.Data = Geometry.Parse("M75,93 L-20,93");
                        RotateTransform rotateTransform = new RotateTransform();
                        rotateTransform.CenterX = 75.0;
                        rotateTransform.CenterY = 93.0;
                        rotateTransform.Angle = 4.5 * (double)i;
                        path.RenderTransform = rotateTransform;
                        this.canvas.Children.Insert(Index, path);
                    }
                    // Places the call grid at its right end and the put grid at its left once the
                    // first layout has settled.
                    SetCallPutScrollToBegining();
                    this.comboBox_strike.SelectionChanged -= this.comboBox_strike_SelectionChanged;
                    this.comboBox_strike.SelectionChanged += this.comboBox_strike_SelectionChanged;
                }
                // Runs on every Loaded so that the MDI window receives the settings items each
                // time this view is attached.
                SetSettingItem();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Finds the inner ScrollViewer of the price, put and call grids, registers each in
        /// scrollViewers under this view's single group, and subscribes to its ScrollChanged. A
        /// viewer that was already found is skipped, which also keeps the dictionary Add from
        /// receiving the same key twice. If any viewer is still missing, a background thread waits
        /// one second and posts another attempt. error_count caps this at three scheduled retries
        /// per instance, counted across all Loaded events.
        /// </summary>
        private void GetScrollViewers()
        {
            try
            {
                bool anyViewerMissing = false;
                if (this.scrollViewer_Price == null)
                {
                    this.scrollViewer_Price = this.GetScrollViewer(this.dataGrid_Price);
                    if (this.scrollViewer_Price != null)
                    {
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewers add scrollViewer_Price");
                        this.scrollViewers.Add(this.scrollViewer_Price, "group" + base.GetHashCode());
                        this.scrollViewer_Price.ScrollChanged += this.scrollViewer_ScrollChanged;
                    }
                    else
                    {
                        anyViewerMissing = true;
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewer_Price is null");
                    }
                }
                if (this.scrollViewer_P == null)
                {
                    this.scrollViewer_P = this.GetScrollViewer(this.dataGrid_Put);
                    if (this.scrollViewer_P != null)
                    {
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewers add scrollViewer_P");
                        this.scrollViewers.Add(this.scrollViewer_P, "group" + base.GetHashCode());
                        this.scrollViewer_P.ScrollChanged += this.scrollViewer_ScrollChanged;
                    }
                    else
                    {
                        anyViewerMissing = true;
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewer_P is null");
                    }
                }
                if (this.scrollViewer_C == null)
                {
                    this.scrollViewer_C = this.GetScrollViewer(this.dataGrid_Call);
                    if (this.scrollViewer_C != null)
                    {
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewers add scrollViewer_C");
                        this.scrollViewers.Add(this.scrollViewer_C, "group" + base.GetHashCode());
                        this.scrollViewer_C.ScrollChanged += this.scrollViewer_ScrollChanged;
                    }
                    else
                    {
                        anyViewerMissing = true;
                        commonLogs.Debug(this, "[GetScrollViewers] scrollViewer_C is null");
                    }
                }
                if (anyViewerMissing && this.error_count < 3)
                {
                    // The one-second wait runs on its own thread so the UI thread is not blocked.
                    // The retry itself is posted through sync, because the visual tree may only be
                    // accessed on the UI thread.
                    new Thread(delegate ()
                    {
                        Thread.Sleep(1000);
                        this.sync.Post(delegate (object _)
                        {
                            try
                            {
                                GetScrollViewers();
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                        }, null);
                    }).Start();
                    // Incremented once per scheduled retry, whether or not that retry later
                    // succeeds.
                    this.error_count++;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree below element that returns the first ScrollViewer
        /// found; the loop condition stops at the first hit. Returns null for a null element or one
        /// that has no visual children yet. Children that are not UIElements give null through the
        /// `as` cast, so those children and their subtrees are skipped.
        /// </summary>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            ScrollViewer result;
            if (element == null)
            {
                result = null;
            }
            else
            {
                ScrollViewer scrollViewer = null;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && scrollViewer == null; i++)
                {
                    if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                    {
                        scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(element, i);
                    }
                    else
                    {
                        scrollViewer = this.GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                    }
                }
                result = scrollViewer;
            }
            return result;
        }

        /// <summary>
        /// Ignores notifications that carry no offset change, such as viewport or extent size
        /// changes, so only real scrolling is passed on. This also ends the chain of events once
        /// the partner viewers have reached matching offsets.
        /// </summary>
        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (!e.VerticalChange.Equals(0.0) || !e.HorizontalChange.Equals(0.0))
                {
                    ScrollViewer scrollViewer = sender as ScrollViewer;
                    this.Scroll(scrollViewer);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the vertical offset of the viewer that moved to every other viewer in its group,
        /// and sets their horizontal offset to the mirrored position, measured from the right end.
        /// For example, a changed viewer with ScrollableWidth 200 at offset 50 has ratio 0.25, so a
        /// partner with ScrollableWidth 400 moves to 400 - 400 × 0.25 = 300, which is 100 from its
        /// right end.
        /// </summary>
        private void Scroll(ScrollViewer changedScrollViewer)
        {
            try
            {
                // Throws if the viewer was never registered by GetScrollViewers; the catch below
                // logs it.
                string scrollGroup = this.scrollViewers[changedScrollViewer];
                this.verticalScrollOffsets[scrollGroup] = changedScrollViewer.VerticalOffset;
                this.horizontalScrollOffsets[scrollGroup] = changedScrollViewer.HorizontalOffset;
                foreach (KeyValuePair<ScrollViewer, string> keyValuePair in from s in this.scrollViewers
                                                                            where s.Value == scrollGroup && !(s.Key == changedScrollViewer)
                                                                            select s)
                {
                    // A partner is moved only when its offset differs, which stops the change from
                    // echoing back and forth through ScrollChanged.
                    if (!keyValuePair.Key.VerticalOffset.Equals(changedScrollViewer.VerticalOffset))
                    {
                        keyValuePair.Key.ScrollToVerticalOffset(changedScrollViewer.VerticalOffset);
                    }
                    // Partners with no horizontal range are left alone, which also avoids dividing
                    // by their zero width below.
                    if (!keyValuePair.Key.ScrollableWidth.Equals(0.0))
                    {
                        // When the changed viewer has no horizontal range, an offset of 0 over a
                        // width of 0 gives NaN, and horizontal mirroring is skipped.
                        double horizontalRatio = changedScrollViewer.HorizontalOffset / changedScrollViewer.ScrollableWidth;
                        if (!double.IsNaN(horizontalRatio))
                        {
                            // (width - offset) / width is the partner's current ratio counted from
                            // its right end; equality means the partner already mirrors the
                            // changed viewer.
                            if (!((keyValuePair.Key.ScrollableWidth - keyValuePair.Key.HorizontalOffset) / keyValuePair.Key.ScrollableWidth).Equals(horizontalRatio))
                            {
                                keyValuePair.Key.ScrollToHorizontalOffset(keyValuePair.Key.ScrollableWidth - keyValuePair.Key.ScrollableWidth * horizontalRatio);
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
        /// Queues, at ContextIdle priority so that pending layout runs first, a scroll that puts
        /// the put grid at its left edge and the call grid at its right edge. The call-grid scroll
        /// is queued once more at the same priority and re-checks ScrollableWidth, so a right end
        /// that moves during the following layout pass is reached again. Viewers that have not been
        /// found yet are skipped.
        /// </summary>
        public void SetCallPutScrollToBegining()
        {
            try
            {
                base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                {
                    try
                    {
                        if (scrollViewer_P != null)
                        {
                            this.scrollViewer_P.ScrollToHorizontalOffset(0.0);
                        }
                        if (scrollViewer_C != null && scrollViewer_C.ScrollableWidth > 0.0)
                        {
                            scrollViewer_C.ScrollToRightEnd();
                        }
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                        {
                            if (scrollViewer_C != null && scrollViewer_C.ScrollableWidth > 0.0)
                            {
                                this.scrollViewer_C.ScrollToRightEnd();
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(this, ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Walks up from the clicked element to the nearest cell or column header. A double-click
        /// on a header does nothing; one on a cell inside a data row calls GoATM on the view model.
        /// </summary>
        private void dataGrid_Price_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dependencyObject = (DependencyObject)e.OriginalSource;
                while (dependencyObject != null && !(dependencyObject is DataGridCell) && !(dependencyObject is DataGridColumnHeader))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }
                if (dependencyObject != null)
                {
                    if (dependencyObject is DataGridCell)
                    {
                        while (dependencyObject != null && !(dependencyObject is DataGridRow))
                        {
                            dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                        }
                        if (dependencyObject is DataGridRow)
                        {
                            this.viewModel.GoATM();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Index of the row's item in its DataGrid, read from the grid's item container generator.
        /// The `as` cast yields null when the row's owner is not a DataGrid, and the call then
        /// throws.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        private void grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void dataGrid_Call_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void dataGrid_Call_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void dataGrid_Call_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Clicking the side combo toggles the row between Buy and Sell instead of opening the
        /// dropdown. The combo's Tag holds the row's OptionData or UnderlyingData, and any side
        /// value other than Buy or Sell is left unchanged.
        /// </summary>
        private void comboBox_side_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                OptionData optionData = comboBox.Tag as OptionData;
                if (optionData != null)
                {
                    if (optionData.Side == (int)Puzzle.Predefine.Domains.Side.Buy)
                    {
                        optionData.Side = (int)Puzzle.Predefine.Domains.Side.Sell;
                    }
                    else
                    {
                        if (optionData.Side == (int)Puzzle.Predefine.Domains.Side.Sell)
                        {
                            optionData.Side = (int)Puzzle.Predefine.Domains.Side.Buy;
                        }
                    }
                }
                else
                {
                    if (comboBox.Tag != null)
                    {
                        UnderlyingData underlyingData = comboBox.Tag as UnderlyingData;
                        if (underlyingData != null)
                        {
                            if (underlyingData.Side == (int)Puzzle.Predefine.Domains.Side.Buy)
                            {
                                underlyingData.Side = (int)Puzzle.Predefine.Domains.Side.Sell;
                            }
                            else
                            {
                                if (underlyingData.Side == (int)Puzzle.Predefine.Domains.Side.Sell)
                                {
                                    underlyingData.Side = (int)Puzzle.Predefine.Domains.Side.Buy;
                                }
                            }
                        }
                    }
                }
                // Marking the preview event handled keeps the ComboBox from processing the press,
                // so the dropdown stays closed for both kinds of row.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// On every resize, the call/put scroll positions are re-anchored and the view model
        /// re-centres through GoATM.
        /// </summary>
        private void SimpleSymbolWidget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                this.SetCallPutScrollToBegining();
                this.viewModel.GoATM();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Keeps the price grid without a selection. Setting -1 raises SelectionChanged once more,
        /// but that second call has nothing left to clear.
        /// </summary>
        private void dataGrid_Price_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.dataGrid_Price.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void btn_reset_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.viewModel.ResetSelection();
        }

        /// <summary>
        /// Applies a new strike count chosen in the combo. The item's Tag is parsed as a number,
        /// and a non-numeric tag such as "All" becomes -1. Nothing happens when the count is
        /// unchanged, which also absorbs the re-selection made by SetSettingString.
        /// </summary>
        private void comboBox_strike_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.SelectedItem != null)
                {
                    ComboBoxItem comboBoxItem = comboBox.SelectedItem as ComboBoxItem;
                    int show_strike_count = 0;
                    if (!int.TryParse(comboBoxItem.Tag.ToString(), out show_strike_count))
                    {
                        show_strike_count = -1;
                    }
                    // The field is updated before StartChangeShowStrike runs. When a class type is
                    // selected, the text "exchange,classType,count" (for example "B,A,5") is then
                    // sent on DeltaSpiritLevel_ChangeShowStrike.
                    if (show_strike_count != this.m_show_strike_count)
                    {
                        this.m_show_strike_count = show_strike_count;
                        this.viewModel.StartChangeShowStrike();
                        if (this.viewModel.SelectedClassType != null)
                        {
                            string string_data = this.viewModel.SelectedClassType.ExchangeInfo.Code + "," + this.viewModel.SelectedClassType.Code + "," + this.m_show_strike_count.ToString();
                            Func.SendMessage(this, MessageType.DataMessage, string_data, "DeltaSpiritLevel_ChangeShowStrike");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// The PL, greeks and underlying grids turn the vertical mouse wheel into horizontal
        /// scrolling. Each finds its ScrollViewer lazily on first use and does nothing while the
        /// viewer is still missing.
        /// </summary>
        private void dataGrid_PL_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (this.scrollViewer_PL == null)
                {
                    this.scrollViewer_PL = this.GetScrollViewer(this.dataGrid_PL);
                }
                if (this.scrollViewer_PL != null)
                {
                    this.ScrollHorizontalScrollBar(this.scrollViewer_PL, e.Delta);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Same wheel-to-horizontal handling as the PL grid, using the greeks grid's own cached
        /// viewer.
        /// </summary>
        private void dataGrid_greeks_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (this.scrollViewer_greeks == null)
                {
                    this.scrollViewer_greeks = this.GetScrollViewer(this.dataGrid_greeks);
                }
                if (this.scrollViewer_greeks != null)
                {
                    this.ScrollHorizontalScrollBar(this.scrollViewer_greeks, e.Delta);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Same wheel-to-horizontal handling as the PL grid, using the underlying grid's own cached
        /// viewer.
        /// </summary>
        private void dataGrid_underlying_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (this.scrollViewer_underlying == null)
                {
                    this.scrollViewer_underlying = this.GetScrollViewer(this.dataGrid_underlying);
                }
                if (this.scrollViewer_underlying != null)
                {
                    this.ScrollHorizontalScrollBar(this.scrollViewer_underlying, e.Delta);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Moves 30 units per wheel notch whatever the size of delta. A positive delta (wheel
        /// turned away from the user) scrolls left, a negative one scrolls right, and zero does
        /// nothing. The ScrollViewer clamps out-of-range offsets, so repeated scrolling stops at
        /// either end.
        /// </summary>
        private void ScrollHorizontalScrollBar(ScrollViewer scrolViewer, int delta)
        {
            try
            {
                if (delta > 0)
                {
                    scrolViewer.ScrollToHorizontalOffset(scrolViewer.HorizontalOffset - 30.0);
                }
                else
                {
                    if (delta < 0)
                    {
                        scrolViewer.ScrollToHorizontalOffset(scrolViewer.HorizontalOffset + 30.0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Marks the wheel event handled so that the handlers after this one, including the
        /// underlying quantity control's own, treat it as already processed.
        /// </summary>
        private void intUpDown_orderQty_underlying_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Opens the detail dialog modally over the window that hosts this view. A new dialog is
        /// built once the previous one is no longer loaded, and SetDetailData runs first so the
        /// dialog shows the current selection.
        /// </summary>
        private void grid_detail_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.detail_win == null || !this.detail_win.IsLoaded)
                {
                    this.detail_win = new DetailWindowView(this);
                }
                this.detail_win.Owner = Window.GetWindow(this);
                new List<OptionData>(this.viewModel.list_selected_call).AddRange(this.viewModel.list_selected_put);
                this.viewModel.SetDetailData();
                this.detail_win.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Sends an order only when the selected quantities add up to more than zero. For example,
        /// a call with Qty 2, a put with Qty 1 and the checked underlying row with Qty 3 give 6.
        /// The underlying row counts only when an underlying symbol is set and its row is checked.
        /// </summary>
        private void btn_sendOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int totalQty = 0;
                foreach (OptionData optionData in this.viewModel.list_selected_call)
                {
                    totalQty += optionData.Qty;
                }
                foreach (OptionData optionData in this.viewModel.list_selected_put)
                {
                    totalQty += optionData.Qty;
                }
                if (!string.IsNullOrEmpty(this.viewModel.m_underlying) && this.viewModel.underlyingDatas[0].IsChecked)
                {
                    totalQty += this.viewModel.underlyingDatas[0].Qty;
                }
                if (totalQty > 0)
                {
                    // With the confirm flag at "1", which is also the default when the key is
                    // missing, SetDetailData runs and a modal OrderConfirmWindow must return
                    // DialogResult true. Closing it any other way cancels the order.
                    if (Util.ReadString("DeltaSpiritLevel", "ShowOrderConfirmWindow", "1", this.m_strFile, "utf-8") == "1")
                    {
                        this.viewModel.SetDetailData();
                        OrderConfirmWindow orderConfirmWindow = new OrderConfirmWindow(this);
                        orderConfirmWindow.ShowDialog();
                        bool? dialogResult = orderConfirmWindow.DialogResult;
                        if (dialogResult != true)
                        {
                            return;
                        }
                    }
                    this.viewModel.SendOrder();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Unchecks one selected product by symbol: the underlying row when the symbol equals the
        /// underlying, otherwise the call or put flag of the first price row whose call or put
        /// symbol matches. Later rows are not searched, and an unknown symbol changes nothing.
        /// </summary>
        public void DeleteSelectProduct(string symbol)
        {
            try
            {
                if (symbol == this.viewModel.m_underlying)
                {
                    this.viewModel.underlyingDatas[0].IsChecked = false;
                }
                else
                {
                    foreach (PriceData priceData in this.viewModel.dict_priceData.Values)
                    {
                        if (priceData.Symbol_Call == symbol)
                        {
                            priceData.IsChecked_Call = false;
                            break;
                        }
                        if (priceData.Symbol_Put == symbol)
                        {
                            priceData.IsChecked_Put = false;
                            break;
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
        /// Column context menu for a grid, dispatched on the item's Tag: 1 auto-fits the text
        /// columns and 2 opens the column-setting dialog modally. A Tag that is not an integer
        /// throws in int.Parse and is logged; any other integer does nothing.
        /// </summary>
        private void MenuItem_Click_PL(object sender, RoutedEventArgs e)
        {
            try
            {
                int menuTag = int.Parse((sender as MenuItem).Tag.ToString());
                switch (menuTag)
                {
                    case 1:
                        foreach (object column in this.dataGrid_PL.Columns)
                        {
                            DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                            if (dataGridTextColumn != null)
                            {
                                // The width is first set to a fixed value so that the following
                                // Auto assignment is a real property change and the column is
                                // measured again. Assigning Auto to a column that is already Auto
                                // would not refit it.
                                dataGridTextColumn.Width = new DataGridLength(1.0);
                                dataGridTextColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                        }
                        break;
                    case 2:
                        // A closed WPF window cannot be shown again, so a new dialog is built when
                        // the previous one is no longer loaded. A dialog that is still alive only
                        // has its parent refreshed.
                        if (this.win_pl == null || !this.win_pl.IsLoaded)
                        {
                            this.win_pl = new ColumnSettingWindow(this, this.dataGrid_PL);
                        }
                        else
                        {
                            this.win_pl.parent = this;
                        }
                        // Setting Owner keeps the modal dialog above the window that hosts this
                        // view.
                        Window window = Window.GetWindow(this);
                        this.win_pl.Owner = window;
                        this.win_pl.ShowDialog();
                        break;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void MenuItem_Click_Greeks(object sender, RoutedEventArgs e)
        {
            try
            {
                int menuTag = int.Parse((sender as MenuItem).Tag.ToString());
                switch (menuTag)
                {
                    case 1:
                        foreach (object column in this.dataGrid_greeks.Columns)
                        {
                            DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                            if (dataGridTextColumn != null)
                            {
                                dataGridTextColumn.Width = new DataGridLength(1.0);
                                dataGridTextColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                        }
                        break;
                    case 2:
                        if (this.win_greeks == null || !this.win_greeks.IsLoaded)
                        {
                            this.win_greeks = new ColumnSettingWindow(this, this.dataGrid_greeks);
                        }
                        else
                        {
                            this.win_greeks.parent = this;
                        }
                        Window window = Window.GetWindow(this);
                        this.win_greeks.Owner = window;
                        this.win_greeks.ShowDialog();
                        break;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void MenuItem_Click_Underlying(object sender, RoutedEventArgs e)
        {
            try
            {
                int menuTag = int.Parse((sender as MenuItem).Tag.ToString());
                switch (menuTag)
                {
                    case 1:
                        foreach (object column in this.dataGrid_underlying.Columns)
                        {
                            DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                            if (dataGridTextColumn != null)
                            {
                                dataGridTextColumn.Width = new DataGridLength(1.0);
                                dataGridTextColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                        }
                        break;
                    case 2:
                        if (this.win_underlying == null || !this.win_underlying.IsLoaded)
                        {
                            this.win_underlying = new ColumnSettingWindow(this, this.dataGrid_underlying);
                        }
                        else
                        {
                            this.win_underlying.parent = this;
                        }
                        Window window = Window.GetWindow(this);
                        this.win_underlying.Owner = window;
                        this.win_underlying.ShowDialog();
                        break;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The call menu also auto-fits the put grid, and its dialog is built for the call grid
        /// only. Visibility chosen there reaches the put grid through the Call message, which
        /// updates both grids.
        /// </summary>
        private void MenuItem_Click_Call(object sender, RoutedEventArgs e)
        {
            try
            {
                int menuTag = int.Parse((sender as MenuItem).Tag.ToString());
                switch (menuTag)
                {
                    case 1:
                        foreach (object column in this.dataGrid_Call.Columns)
                        {
                            DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                            if (dataGridTextColumn != null)
                            {
                                dataGridTextColumn.Width = new DataGridLength(1.0);
                                dataGridTextColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                        }
                        foreach (object column in this.dataGrid_Put.Columns)
                        {
                            DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                            if (dataGridTextColumn != null)
                            {
                                dataGridTextColumn.Width = new DataGridLength(1.0);
                                dataGridTextColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                        }
                        break;
                    case 2:
                        if (this.win_call == null || !this.win_call.IsLoaded)
                        {
                            this.win_call = new ColumnSettingWindow(this, this.dataGrid_Call);
                        }
                        else
                        {
                            this.win_call.parent = this;
                        }
                        Window window = Window.GetWindow(this);
                        this.win_call.Owner = window;
                        this.win_call.ShowDialog();
                        break;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// These single-row grids never keep a selection; each change is undone at once.
        /// </summary>
        private void dataGrid_PL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.dataGrid_PL.SelectedIndex = -1;
        }

        private void dataGrid_greeks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.dataGrid_greeks.SelectedIndex = -1;
        }

        private void dataGrid_underlying_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.dataGrid_underlying.SelectedIndex = -1;
        }

        /// <summary>
        /// Dispatches framework messages by group name. A show/hide message for this instance
        /// applies the dialog's choices to the matching grid (Call covers both call and put), which
        /// also saves every grid's layout to the INI. It then broadcasts
        /// DeltaSpiritLevel_RestoreColumnSetting at ContextIdle, so registered instances reload
        /// that layout. Other groups are ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "DeltaSpiritLevel_ChangeColumnShowHide_PL" + base.GetHashCode())
                {
                    this.ModifyColumnSetting(this.dataGrid_PL);
                    Func.SendMessage(this, MessageType.DataMessage, null, DispatcherPriority.ContextIdle, "DeltaSpiritLevel_RestoreColumnSetting");
                }
                else
                {
                    if (Group.ToString() == "DeltaSpiritLevel_ChangeColumnShowHide_Greeks" + base.GetHashCode())
                    {
                        this.ModifyColumnSetting(this.dataGrid_greeks);
                        Func.SendMessage(this, MessageType.DataMessage, null, DispatcherPriority.ContextIdle, "DeltaSpiritLevel_RestoreColumnSetting");
                    }
                    else
                    {
                        if (Group.ToString() == "DeltaSpiritLevel_ChangeColumnShowHide_Underlying" + base.GetHashCode())
                        {
                            this.ModifyColumnSetting(this.dataGrid_underlying);
                            Func.SendMessage(this, MessageType.DataMessage, null, DispatcherPriority.ContextIdle, "DeltaSpiritLevel_RestoreColumnSetting");
                        }
                        else
                        {
                            if (Group.ToString() == "DeltaSpiritLevel_ChangeColumnShowHide_Call" + base.GetHashCode())
                            {
                                this.ModifyColumnSetting(this.dataGrid_Call);
                                this.ModifyColumnSetting(this.dataGrid_Put);
                                Func.SendMessage(this, MessageType.DataMessage, null, DispatcherPriority.ContextIdle, "DeltaSpiritLevel_RestoreColumnSetting");
                            }
                            else
                            {
                                if (Group.ToString() == "DeltaSpiritLevel_RestoreColumnSetting")
                                {
                                    this.RestoreColumnSetting();
                                }
                                else
                                {
                                    if (Group.ToString() == "DeltaSpiritLevel_ChangeShowOrderConfirmWindow")
                                    {
                                        // The flag is re-read from the shared INI, defaulting to
                                        // "1", so every instance's check mark follows the value
                                        // the toggling instance just wrote.
                                        if (Util.ReadString("DeltaSpiritLevel", "ShowOrderConfirmWindow", "1", this.m_strFile, "utf-8") == "1")
                                        {
                                            this.item_showOrderConfirm.IsChecked = true;
                                        }
                                        else
                                        {
                                            this.item_showOrderConfirm.IsChecked = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Shows or hides each text or template column whose header text equals a ColumnData name
        /// in the static ColumnSettingWindow.colDatas list, making it visible when Check is true.
        /// The first matching name wins, and columns with no header or no match keep their current
        /// visibility.
        /// </summary>
        public void ModifyColumnSetting(DataGrid datagrid)
        {
            try
            {
                foreach (object column in datagrid.Columns)
                {
                    DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                    if (dataGridTextColumn != null && dataGridTextColumn.Header != null)
                    {
                        foreach (ColumnData columnData in ColumnSettingWindow.colDatas)
                        {
                            if (dataGridTextColumn.Header.ToString() == columnData.Name)
                            {
                                dataGridTextColumn.Visibility = (columnData.Check ? Visibility.Visible : Visibility.Collapsed);
                                break;
                            }
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn dataGridTemplateColumn = column as DataGridTemplateColumn;
                        if (dataGridTemplateColumn != null && dataGridTemplateColumn.Header != null)
                        {
                            foreach (ColumnData columnData in ColumnSettingWindow.colDatas)
                            {
                                if (dataGridTemplateColumn.Header.ToString() == columnData.Name)
                                {
                                    dataGridTemplateColumn.Visibility = (columnData.Check ? Visibility.Visible : Visibility.Collapsed);
                                    break;
                                }
                            }
                        }
                    }
                }
                // Saves the layout of every grid, not only the one passed in.
                this.SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[]
                {
            ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Writes two comma-separated lists per grid to the DeltaSpiritLevel section, both in the
        /// grid's column declaration order: 1 or 0 for visible or hidden, and each column's
        /// DisplayIndex. For example, three columns with the second hidden and the first two
        /// swapped on screen give Visible "1,0,1" and Index "1,0,2". Only text and template columns
        /// are listed.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> plVisible = new List<int>();
                List<int> plIndex = new List<int>();
                foreach (object column in this.dataGrid_PL.Columns)
                {
                    DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                    if (dataGridTextColumn != null)
                    {
                        plVisible.Add((dataGridTextColumn.Visibility == Visibility.Visible) ? 1 : 0);
                        plIndex.Add(dataGridTextColumn.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn dataGridTemplateColumn = column as DataGridTemplateColumn;
                        if (dataGridTemplateColumn != null)
                        {
                            plVisible.Add((dataGridTemplateColumn.Visibility == Visibility.Visible) ? 1 : 0);
                            plIndex.Add(dataGridTemplateColumn.DisplayIndex);
                        }
                    }
                }
                Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnVisible_PL", string.Join<int>(",", plVisible.ToArray()), this.m_strFile, "utf-8");
                Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnIndex_PL", string.Join<int>(",", plIndex.ToArray()), this.m_strFile, "utf-8");
                List<int> greeksVisible = new List<int>();
                List<int> greeksIndex = new List<int>();
                foreach (object column in this.dataGrid_greeks.Columns)
                {
                    DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                    if (dataGridTextColumn != null)
                    {
                        greeksVisible.Add((dataGridTextColumn.Visibility == Visibility.Visible) ? 1 : 0);
                        greeksIndex.Add(dataGridTextColumn.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn dataGridTemplateColumn = column as DataGridTemplateColumn;
                        if (dataGridTemplateColumn != null)
                        {
                            greeksVisible.Add((dataGridTemplateColumn.Visibility == Visibility.Visible) ? 1 : 0);
                            greeksIndex.Add(dataGridTemplateColumn.DisplayIndex);
                        }
                    }
                }
                Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnVisible_Greeks", string.Join<int>(",", greeksVisible.ToArray()), this.m_strFile, "utf-8");
                Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnIndex_Greeks", string.Join<int>(",", greeksIndex.ToArray()), this.m_strFile, "utf-8");
                List<int> underlyingVisible = new List<int>();
                List<int> underlyingIndex = new List<int>();
                foreach (object column in this.dataGrid_underlying.Columns)
                {
                    DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                    if (dataGridTextColumn != null)
                    {
                        underlyingVisible.Add((dataGridTextColumn.Visibility == Visibility.Visible) ? 1 : 0);
                        underlyingIndex.Add(dataGridTextColumn.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn dataGridTemplateColumn = column as DataGridTemplateColumn;
                        if (dataGridTemplateColumn != null)
                        {
                            underlyingVisible.Add((dataGridTemplateColumn.Visibility == Visibility.Visible) ? 1 : 0);
                            underlyingIndex.Add(dataGridTemplateColumn.DisplayIndex);
                        }
                    }
                }
                Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnVisible_Underlying", string.Join<int>(",", underlyingVisible.ToArray()), this.m_strFile, "utf-8");
                Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnIndex_Underlying", string.Join<int>(",", underlyingIndex.ToArray()), this.m_strFile, "utf-8");
                // Only the call grid is saved for the call/put pair; the put order is rebuilt from
                // it by SetColumnOrderFromCall on restore.
                List<int> callVisible = new List<int>();
                List<int> callIndex = new List<int>();
                foreach (object column in this.dataGrid_Call.Columns)
                {
                    DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                    if (dataGridTextColumn != null)
                    {
                        callVisible.Add((dataGridTextColumn.Visibility == Visibility.Visible) ? 1 : 0);
                        callIndex.Add(dataGridTextColumn.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn dataGridTemplateColumn = column as DataGridTemplateColumn;
                        if (dataGridTemplateColumn != null)
                        {
                            callVisible.Add((dataGridTemplateColumn.Visibility == Visibility.Visible) ? 1 : 0);
                            callIndex.Add(dataGridTemplateColumn.DisplayIndex);
                        }
                    }
                }
                Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnVisible_Call", string.Join<int>(",", callVisible.ToArray()), this.m_strFile, "utf-8");
                Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnIndex_Call", string.Join<int>(",", callIndex.ToArray()), this.m_strFile, "utf-8");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[]
                {
            ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Reapplies the saved visibility and order to the PL, greeks, underlying and call grids,
        /// then applies per-header overrides, mirrors the call order onto the put grid and anchors
        /// the call/put scroll. Each grid's ColumnDisplayIndexChanged handler is detached while its
        /// columns move, so intermediate orders do not trigger SaveColumnSetting and overwrite the
        /// stored lists halfway through. An index list that is malformed or out of range throws,
        /// and the outer catch logs it, ending the restore at that grid.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                this.dataGrid_PL.ColumnDisplayIndexChanged -= this.Datagrid_ColumnDisplayIndexChanged;
                string plVisibleSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnVisible_PL", "", this.m_strFile, "utf-8");
                string plIndexSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnIndex_PL", "", this.m_strFile, "utf-8");
                // An empty string means no saved layout, so the grid keeps its XAML visibility.
                if (plVisibleSetting != "")
                {
                    string[] plVisibleFlags = plVisibleSetting.Split(new char[]
                    {
                ','
                    });
                    List<string> plVisible = new List<string>(plVisibleFlags);
                    // Pads the lists for columns added since the layout was saved: each extra
                    // column is marked hidden and appended at the end of the index list. For
                    // example, stored Visible "1,1" and Index "1,0" on a three-column grid add one
                    // "0" and the index 1 + 2 - 1 = 2, giving "1,1,0" and "1,0,2".
                    if (plVisible.Count < this.dataGrid_PL.Columns.Count)
                    {
                        for (int i = 1; i <= this.dataGrid_PL.Columns.Count - plVisibleFlags.Length; i++)
                        {
                            plVisible.Add("0");
                            int addedIndex = i + plVisibleFlags.Length - 1;
                            plIndexSetting = plIndexSetting + "," + addedIndex.ToString();
                        }
                    }
                    // Visibility is applied by position in Columns and only to text columns;
                    // template columns keep their current visibility at this step.
                    foreach (object column in this.dataGrid_PL.Columns)
                    {
                        DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                        if (dataGridTextColumn != null)
                        {
                            int columnIndex = this.dataGrid_PL.Columns.IndexOf(dataGridTextColumn);
                            if (plVisible.Count > columnIndex)
                            {
                                if (plVisible[columnIndex] == "0")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    dataGridTextColumn.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (plIndexSetting != "")
                {
                    string[] plIndexes = plIndexSetting.Split(new char[]
                    {
                ','
                    });
                    // Inverts the stored list: entry j is column j's display position, so
                    // columnAtPosition[position] holds the column. "1,0,2" gives columnAtPosition
                    // {1,0,2}. Every entry must be an integer from 0 to the list length minus one,
                    // or the array access throws.
                    int[] columnAtPosition = new int[plIndexes.Length];
                    for (int j = 0; j < plIndexes.Length; j++)
                    {
                        columnAtPosition[int.Parse(plIndexes[j])] = j;
                    }
                    // Positions are assigned left to right. Moving a column to position k only
                    // shifts columns at positions k and above, none of which are final yet, so
                    // each earlier placement holds. A stored column number beyond the grid's
                    // current count is skipped.
                    for (int k = 0; k < columnAtPosition.Length; k++)
                    {
                        if (this.dataGrid_PL.Columns.Count > columnAtPosition[k])
                        {
                            this.dataGrid_PL.Columns[columnAtPosition[k]].DisplayIndex = k;
                        }
                    }
                }
                this.dataGrid_PL.ColumnDisplayIndexChanged += this.Datagrid_ColumnDisplayIndexChanged;
                // Same visibility and order steps as for the PL grid above, applied to the greeks
                // grid with its own keys.
                this.dataGrid_greeks.ColumnDisplayIndexChanged -= this.Datagrid_ColumnDisplayIndexChanged;
                string greeksVisibleSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnVisible_Greeks", "", this.m_strFile, "utf-8");
                string greeksIndexSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnIndex_Greeks", "", this.m_strFile, "utf-8");
                if (greeksVisibleSetting != "")
                {
                    string[] greeksVisibleFlags = greeksVisibleSetting.Split(new char[]
                    {
                ','
                    });
                    List<string> greeksVisible = new List<string>(greeksVisibleFlags);
                    if (greeksVisible.Count < this.dataGrid_greeks.Columns.Count)
                    {
                        for (int l = 1; l <= this.dataGrid_greeks.Columns.Count - greeksVisibleFlags.Length; l++)
                        {
                            greeksVisible.Add("0");
                            int addedIndex = l + greeksVisibleFlags.Length - 1;
                            greeksIndexSetting = greeksIndexSetting + "," + addedIndex.ToString();
                        }
                    }
                    foreach (object column in this.dataGrid_greeks.Columns)
                    {
                        DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                        if (dataGridTextColumn != null)
                        {
                            int columnIndex = this.dataGrid_greeks.Columns.IndexOf(dataGridTextColumn);
                            if (greeksVisible.Count > columnIndex)
                            {
                                if (greeksVisible[columnIndex] == "0")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    dataGridTextColumn.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (greeksIndexSetting != "")
                {
                    string[] greeksIndexes = greeksIndexSetting.Split(new char[]
                    {
                ','
                    });
                    int[] columnAtPosition = new int[greeksIndexes.Length];
                    for (int m = 0; m < greeksIndexes.Length; m++)
                    {
                        columnAtPosition[int.Parse(greeksIndexes[m])] = m;
                    }
                    for (int n = 0; n < columnAtPosition.Length; n++)
                    {
                        if (this.dataGrid_greeks.Columns.Count > columnAtPosition[n])
                        {
                            this.dataGrid_greeks.Columns[columnAtPosition[n]].DisplayIndex = n;
                        }
                    }
                }
                this.dataGrid_greeks.ColumnDisplayIndexChanged += this.Datagrid_ColumnDisplayIndexChanged;
                this.dataGrid_greeks.ColumnDisplayIndexChanged += this.Datagrid_ColumnDisplayIndexChanged;
                // Same visibility and order steps as for the PL grid, applied to the underlying
                // grid with its own keys.
                this.dataGrid_underlying.ColumnDisplayIndexChanged -= this.Datagrid_ColumnDisplayIndexChanged;
                string underlyingVisibleSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnVisible_Underlying", "", this.m_strFile, "utf-8");
                string underlyingIndexSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnIndex_Underlying", "", this.m_strFile, "utf-8");
                if (underlyingVisibleSetting != "")
                {
                    string[] underlyingVisibleFlags = underlyingVisibleSetting.Split(new char[]
                    {
                ','
                    });
                    List<string> underlyingVisible = new List<string>(underlyingVisibleFlags);
                    if (underlyingVisible.Count < this.dataGrid_underlying.Columns.Count)
                    {
                        for (int i = 1; i <= this.dataGrid_underlying.Columns.Count - underlyingVisibleFlags.Length; i++)
                        {
                            underlyingVisible.Add("0");
                            int addedIndex = i + underlyingVisibleFlags.Length - 1;
                            underlyingIndexSetting = underlyingIndexSetting + "," + addedIndex.ToString();
                        }
                    }
                    foreach (object column in this.dataGrid_underlying.Columns)
                    {
                        DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                        if (dataGridTextColumn != null)
                        {
                            int columnIndex = this.dataGrid_underlying.Columns.IndexOf(dataGridTextColumn);
                            if (underlyingVisible.Count > columnIndex)
                            {
                                if (underlyingVisible[columnIndex] == "0")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    dataGridTextColumn.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (underlyingIndexSetting != "")
                {
                    string[] underlyingIndexes = underlyingIndexSetting.Split(new char[]
                    {
                ','
                    });
                    int[] columnAtPosition = new int[underlyingIndexes.Length];
                    for (int j = 0; j < underlyingIndexes.Length; j++)
                    {
                        columnAtPosition[int.Parse(underlyingIndexes[j])] = j;
                    }
                    for (int k = 0; k < columnAtPosition.Length; k++)
                    {
                        if (this.dataGrid_underlying.Columns.Count > columnAtPosition[k])
                        {
                            this.dataGrid_underlying.Columns[columnAtPosition[k]].DisplayIndex = k;
                        }
                    }
                }
                this.dataGrid_underlying.ColumnDisplayIndexChanged += this.Datagrid_ColumnDisplayIndexChanged;
                this.dataGrid_underlying.ColumnDisplayIndexChanged += this.Datagrid_ColumnDisplayIndexChanged;
                // Same steps for the call grid, except that padding adds hidden flags without
                // extending the index list.
                this.dataGrid_Call.ColumnDisplayIndexChanged -= this.Datagrid_ColumnDisplayIndexChanged;
                string callVisibleSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnVisible_Call", "", this.m_strFile, "utf-8");
                string callIndexSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_DetailColumnIndex_Call", "", this.m_strFile, "utf-8");
                if (callVisibleSetting != "")
                {
                    string[] callVisibleFlags = callVisibleSetting.Split(new char[]
                    {
                ','
                    });
                    List<string> callVisible = new List<string>(callVisibleFlags);
                    if (callVisible.Count < this.dataGrid_Call.Columns.Count)
                    {
                        for (int i = 1; i <= this.dataGrid_Call.Columns.Count - callVisibleFlags.Length; i++)
                        {
                            callVisible.Add("0");
                        }
                    }
                    foreach (object column in this.dataGrid_Call.Columns)
                    {
                        DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                        if (dataGridTextColumn != null)
                        {
                            int columnIndex = this.dataGrid_Call.Columns.IndexOf(dataGridTextColumn);
                            if (callVisible.Count > columnIndex)
                            {
                                if (callVisible[columnIndex] == "0")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    dataGridTextColumn.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (callIndexSetting != "")
                {
                    string[] callIndexes = callIndexSetting.Split(new char[]
                    {
                ','
                    });
                    int[] columnAtPosition = new int[callIndexes.Length];
                    for (int j = 0; j < callIndexes.Length; j++)
                    {
                        columnAtPosition[int.Parse(callIndexes[j])] = j;
                    }
                    for (int k = 0; k < columnAtPosition.Length; k++)
                    {
                        if (this.dataGrid_Call.Columns.Count > columnAtPosition[k])
                        {
                            this.dataGrid_Call.Columns[columnAtPosition[k]].DisplayIndex = k;
                        }
                    }
                    // The put grid takes the mirror image of the restored call order.
                    this.SetColumnOrderFromCall();
                }
                this.dataGrid_Call.ColumnDisplayIndexChanged += this.Datagrid_ColumnDisplayIndexChanged;
                // Applies per-header overrides stored as comma-separated "Header:True" or
                // "Header:False" entries, for example "A:True,B:False". They come after the saved
                // flags, so they take precedence; any other value leaves the column unchanged.
                // Only text columns are matched, by header text.
                try
                {
                    string[] plOverrides = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_PL", "", this.m_strFile, "utf-8").Split(new char[]
                    {
                ','
                    });
                    foreach (string entry in plOverrides)
                    {
                        // An entry's second part is read only when a column header equals its
                        // first part. A matching entry with no ':' throws, and this block's own
                        // catch logs it without affecting the other grids' overrides.
                        string[] headerAndValue = entry.Split(new char[]
                        {
                    ':'
                        });
                        foreach (object column in this.dataGrid_PL.Columns)
                        {
                            DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                            if (dataGridTextColumn != null && dataGridTextColumn.Header.ToString() == headerAndValue[0])
                            {
                                if (headerAndValue[1] == "True")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    if (headerAndValue[1] == "False")
                                    {
                                        dataGridTextColumn.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
                try
                {
                    // Same override handling as for the PL grid, with the greeks grid's key.
                    string[] greeksOverrides = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_Greeks", "", this.m_strFile, "utf-8").Split(new char[]
                    {
                ','
                    });
                    foreach (string entry in greeksOverrides)
                    {
                        string[] headerAndValue = entry.Split(new char[]
                        {
                    ':'
                        });
                        foreach (object column in this.dataGrid_greeks.Columns)
                        {
                            DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                            if (dataGridTextColumn != null && dataGridTextColumn.Header.ToString() == headerAndValue[0])
                            {
                                if (headerAndValue[1] == "True")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    if (headerAndValue[1] == "False")
                                    {
                                        dataGridTextColumn.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
                try
                {
                    // Same override handling as for the PL grid, with the underlying grid's key.
                    string[] underlyingOverrides = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_Underlying", "", this.m_strFile, "utf-8").Split(new char[]
                    {
                ','
                    });
                    foreach (string entry in underlyingOverrides)
                    {
                        string[] headerAndValue = entry.Split(new char[]
                        {
                    ':'
                        });
                        foreach (object column in this.dataGrid_underlying.Columns)
                        {
                            DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                            if (dataGridTextColumn != null && dataGridTextColumn.Header.ToString() == headerAndValue[0])
                            {
                                if (headerAndValue[1] == "True")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    if (headerAndValue[1] == "False")
                                    {
                                        dataGridTextColumn.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
                try
                {
                    // Call overrides are applied to the put grid as well, to columns with the same
                    // header.
                    string[] callOverrides = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_Call", "", this.m_strFile, "utf-8").Split(new char[]
                    {
                ','
                    });
                    foreach (string entry in callOverrides)
                    {
                        string[] headerAndValue = entry.Split(new char[]
                        {
                    ':'
                        });
                        foreach (object column in this.dataGrid_Call.Columns)
                        {
                            DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                            if (dataGridTextColumn != null && dataGridTextColumn.Header.ToString() == headerAndValue[0])
                            {
                                if (headerAndValue[1] == "True")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Visible;
                                    continue;
                                }
                                if (headerAndValue[1] == "False")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Collapsed;
                                    continue;
                                }
                                continue;
                            }
                        }
                        foreach (object column in this.dataGrid_Put.Columns)
                        {
                            DataGridTextColumn dataGridTextColumn = column as DataGridTextColumn;
                            if (dataGridTextColumn != null && dataGridTextColumn.Header.ToString() == headerAndValue[0])
                            {
                                if (headerAndValue[1] == "True")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Visible;
                                    continue;
                                }
                                if (headerAndValue[1] == "False")
                                {
                                    dataGridTextColumn.Visibility = Visibility.Collapsed;
                                    continue;
                                }
                                continue;
                            }
                        }
                    }
                    // Once the layout is final, the call/put scroll is re-anchored. Both reorder
                    // handlers are detached and then attached, so each grid has exactly one
                    // subscription however often this restore runs.
                    this.SetCallPutScrollToBegining();
                    this.dataGrid_Call.ColumnReordered -= this.DataGrid_Call_ColumnReordered;
                    this.dataGrid_Put.ColumnReordered -= this.DataGrid_Put_ColumnReordered;
                    this.dataGrid_Call.ColumnReordered += this.DataGrid_Call_ColumnReordered;
                    this.dataGrid_Put.ColumnReordered += this.DataGrid_Put_ColumnReordered;
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[]
                {
            ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// A user reorder on either grid is mirrored onto the other. Both handlers are detached
        /// while the mirror is applied and reattached afterwards, so the programmatic DisplayIndex
        /// changes cannot set off a reorder back the other way.
        /// </summary>
        private void DataGrid_Put_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            this.dataGrid_Call.ColumnReordered -= this.DataGrid_Call_ColumnReordered;
            this.dataGrid_Put.ColumnReordered -= this.DataGrid_Put_ColumnReordered;
            this.SetColumnOrderFromPut();
            this.dataGrid_Call.ColumnReordered += this.DataGrid_Call_ColumnReordered;
            this.dataGrid_Put.ColumnReordered += this.DataGrid_Put_ColumnReordered;
        }

        private void DataGrid_Call_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            this.dataGrid_Call.ColumnReordered -= this.DataGrid_Call_ColumnReordered;
            this.dataGrid_Put.ColumnReordered -= this.DataGrid_Put_ColumnReordered;
            this.SetColumnOrderFromCall();
            this.dataGrid_Call.ColumnReordered += this.DataGrid_Call_ColumnReordered;
            this.dataGrid_Put.ColumnReordered += this.DataGrid_Put_ColumnReordered;
        }

        /// <summary>
        /// Gives the put grid the mirror image of the call grid's order. Call column c pairs with
        /// put column n-1-c, and call display position j maps to put position n-1-j. For example, n
        /// = 3 with call display indexes "1,0,2" gives columnAtPosition {1,0,2}: put column 1 goes
        /// to position 2, put column 2 to position 1 and put column 0 to position 0.
        /// </summary>
        public void SetColumnOrderFromCall()
        {
            try
            {
                string displayIndexes = "";
                foreach (object column in this.dataGrid_Call.Columns)
                {
                    // Every call column must be a DataGridTextColumn, and the put grid must have
                    // at least as many columns; otherwise the cast or the index throws and is
                    // logged.
                    DataGridTextColumn dataGridTextColumn = (DataGridTextColumn)column;
                    if (displayIndexes.Length > 0)
                    {
                        displayIndexes += ",";
                    }
                    displayIndexes += dataGridTextColumn.DisplayIndex.ToString();
                }
                if (displayIndexes != "")
                {
                    string[] indexEntries = displayIndexes.Split(new char[]
                    {
                ','
                    });
                    int[] columnAtPosition = new int[indexEntries.Length];
                    for (int i = 0; i < indexEntries.Length; i++)
                    {
                        columnAtPosition[int.Parse(indexEntries[i])] = i;
                    }
                    // Positions are filled from the right end down, n-1 first. Each move then only
                    // shifts columns at or left of the position being filled, so placements
                    // already made to the right hold.
                    for (int j = 0; j < columnAtPosition.Length; j++)
                    {
                        this.dataGrid_Put.Columns[columnAtPosition.Length - 1 - columnAtPosition[j]].DisplayIndex = columnAtPosition.Length - 1 - j;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of SetColumnOrderFromCall: reads the put grid's display indexes and reorders the
        /// call grid with the same reversed pairing.
        /// </summary>
        private void SetColumnOrderFromPut()
        {
            try
            {
                string displayIndexes = "";
                foreach (object column in this.dataGrid_Put.Columns)
                {
                    DataGridTextColumn dataGridTextColumn = (DataGridTextColumn)column;
                    if (displayIndexes.Length > 0)
                    {
                        displayIndexes += ",";
                    }
                    displayIndexes += dataGridTextColumn.DisplayIndex.ToString();
                }
                if (displayIndexes != "")
                {
                    string[] indexEntries = displayIndexes.Split(new char[]
                    {
                ','
                    });
                    int[] columnAtPosition = new int[indexEntries.Length];
                    for (int i = 0; i < indexEntries.Length; i++)
                    {
                        columnAtPosition[int.Parse(indexEntries[i])] = i;
                    }
                    for (int j = 0; j < columnAtPosition.Length; j++)
                    {
                        this.dataGrid_Call.Columns[columnAtPosition.Length - 1 - columnAtPosition[j]].DisplayIndex = columnAtPosition.Length - 1 - j;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Every display-order change is saved at once; RestoreColumnSetting detaches this handler
        /// while it reorders columns itself.
        /// </summary>
        private void Datagrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            this.SaveColumnSetting();
        }

        /// <summary>
        /// Builds two checkable settings-menu items on the first call only and hands the same list
        /// to the MDI window on every call. The confirm-window item starts from the INI flag
        /// (default "1"). The PRIADJ item's check mark is two-way bound to the view model's
        /// ShowSetPRIADJ, and its visibility is bound to ShowSetPriADJVisibility.
        /// </summary>
        public void SetSettingItem()
        {
            try
            {
                if (this.list_menuItem.Count == 0)
                {
                    this.list_menuItem.Add(this.item_showOrderConfirm);
                    this.item_showOrderConfirm.IsCheckable = true;
                    string showOrderConfirm = Util.ReadString("DeltaSpiritLevel", "ShowOrderConfirmWindow", "1", this.m_strFile, "utf-8");
                    if (showOrderConfirm == "1")
                    {
                        this.item_showOrderConfirm.IsChecked = true;
                    }
                    else
                    {
                        this.item_showOrderConfirm.IsChecked = false;
                    }
                    this.item_showOrderConfirm.StaysOpenOnClick = false;
                    this.item_showOrderConfirm.Header = Func.GetResource("DeltaSpiritLevel.ShowOrderConfirmWindow", "显示下单确认视窗").ToString();
                    this.item_showOrderConfirm.Tag = "ShowOrderConfirmWindow";
                    // Both items route clicks to Item_Click, which tells them apart by the Tag
                    // strings set here.
                    this.item_showOrderConfirm.Click += this.Item_Click;
                    MenuItem menuItem = new MenuItem();
                    this.list_menuItem.Add(menuItem);
                    menuItem.IsCheckable = true;
                    menuItem.Header = Func.GetResource("DeltaSpiritLevel.ShowSetPRIADJ", "显示除权息合约").ToString();
                    menuItem.Tag = "ShowSetPRIADJ";
                    menuItem.Click += this.Item_Click;
                    // With PropertyChanged as the trigger, toggling the check mark writes
                    // ShowSetPRIADJ on the view model at once, before Item_Click reads it.
                    Binding checkedBinding = new Binding();
                    checkedBinding.Source = this.viewModel;
                    checkedBinding.Path = new PropertyPath("ShowSetPRIADJ", new object[0]);
                    checkedBinding.Mode = BindingMode.TwoWay;
                    checkedBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    menuItem.SetBinding(MenuItem.IsCheckedProperty, checkedBinding);
                    Binding visibilityBinding = new Binding();
                    visibilityBinding.Source = this.viewModel;
                    visibilityBinding.Path = new PropertyPath("ShowSetPriADJVisibility", new object[0]);
                    menuItem.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
                }
                base.MdiWindow.SetSettingItem2(this.list_menuItem);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Persists a settings-menu toggle. A checkable MenuItem flips IsChecked before raising
        /// Click, so the values read here are already the new state. For the PRIADJ item, that
        /// state has already reached the view model through the two-way binding.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                if (menuItem != null && menuItem.Tag != null)
                {
                    string tag = menuItem.Tag.ToString();
                    if (!(tag == "ShowOrderConfirmWindow"))
                    {
                        if (tag == "ShowSetPRIADJ")
                        {
                            string section = "OptionChains";
                            string key = "ShowSetPRIADJ";
                            string value;
                            if (this.viewModel.ShowSetPRIADJ)
                            {
                                value = "1";
                            }
                            else
                            {
                                value = "0";
                            }
                            Util.WriteString(section, key, value, this.m_strFile, "utf-8");
                            // When the view model has a SetPRIADJ value, atm_type is reset to -1
                            // and firstTimeGoATM is set before SetATM is called again.
                            if (!string.IsNullOrEmpty(this.viewModel.SetPRIADJ))
                            {
                                this.viewModel.atm_type = -1;
                                this.viewModel.firstTimeGoATM = true;
                                this.viewModel.SetATM();
                            }
                        }
                    }
                    else
                    {
                        if (menuItem.IsChecked)
                        {
                            Util.WriteString("DeltaSpiritLevel", "ShowOrderConfirmWindow", "1", this.m_strFile, "utf-8");
                        }
                        else
                        {
                            Util.WriteString("DeltaSpiritLevel", "ShowOrderConfirmWindow", "0", this.m_strFile, "utf-8");
                        }
                        // Broadcasts the change so every registered instance re-reads the flag and
                        // updates its own check mark.
                        Func.SendMessage(this, MessageType.DataMessage, null, "DeltaSpiritLevel_ChangeShowOrderConfirmWindow");
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
    }
}
