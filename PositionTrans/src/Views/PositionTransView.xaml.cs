/*
 * Code-behind of the position-transfer screen. It turns combo-box choices into
 * PositionTransViewModel state and checks the inputs before handing the order to the view model.
 * The view model comes from DataContext and holds a back reference to this view. Two flags under
 * section PositionTrans in UserSetting.ini decide whether a confirm dialog and a follow-up message
 * appear. The message links to the spread report widget through the event platform. Services are
 * copied from PositionTransModule's static properties, so the module must be initialized first.
 */
using I4Framework;
using PositionTrans.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Predefine.Utilities;
using TCoreAPI;

namespace PositionTrans.Views
{
    /// <summary>
    /// PositionTransView.xaml 的交互逻辑
    /// </summary>
    public partial class PositionTransView : UserControl, IChannelObject, IDisposable, IMdiChildAppendContent, IWidget, IMasterOpenWidget
    {
        PositionTransViewModel viewModel;
        protected IMdiWindow mdiWindow;
        protected IMdiWindow ownerWidgetsMdiWindow;
        /// <summary>
        /// Read once when the view is built; these are null if PositionTransModule.OnInitialized
        /// has not run yet.
        /// </summary>
        readonly Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService symbolInfoService = PositionTransModule.SymbolInfoService;
        private readonly ICommonLogs commonLogs =  PositionTransModule.CommonLogs;

        protected Guid channel = Guid.Empty;
        private Guid from_channel = Guid.Empty; 
        protected IEventPlatform eventPlatform;
        protected IEventPlatformFactory eventPlatformFactory;
        private bool isAddNewTab;
        /// <summary>
        /// INI file holding the ShowConfirmWindow and ShowReportMessage flags, both stored under
        /// section PositionTrans.
        /// </summary>
        private string user_setting_file = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Kept as a field so TextBlock2_MouseDown can close the message dialog that ShowMessage
        /// opened.
        /// </summary>
        DialogWindow dialog;
        /// <summary>
        /// Cache for GetSpreadReportViewName. While it stays empty, every call reads the menu file
        /// again.
        /// </summary>
        string SpreadReportViewName = "";
        /// <summary>
        /// DataContext must already hold a PositionTransViewModel, set in XAML; otherwise the next
        /// lines fail on a null view model. SetService here is paired with UnSetService in Dispose.
        /// </summary>
        public PositionTransView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            viewModel = DataContext as PositionTransViewModel;
            viewModel.view = this;
            viewModel.StartTime = DateTime.Now;
            viewModel.SetService();
            text_basisMessage1.Text= Func.GetResource("PositionTrans.BasisMessage1", "(近移远) 需委托基差 < 实时基差").ToString();
            text_basisMessage2.Text= Func.GetResource("PositionTrans.BasisMessage2", "(远移近) 需委托基差 > 实时基差").ToString();
        }

        public void Dispose()
        {
            viewModel.UnSetService();
        }

        public IMdiWindow MdiWindow
        {
            get
            {
                return mdiWindow;
            }
        }

        public bool IsAddNewTab
        {
            get
            {
                return this.isAddNewTab;
            }
            set
            {
                if (this.isAddNewTab != value)
                {
                    this.isAddNewTab = value;
                }
            }
        }

        #region IMdiChildAppendContent 实现

        public virtual void SetFocus()
        {
            
        }

        public bool IsAppendContent { get; set; }

        #endregion

        #region 实现IWidget接口
        public void ResetState()
        {
           
        }
        #endregion
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }
        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {

        }

        #region 实现IChannelObject接口

        public Guid GetChannelId()
        {
            return channel;
        }
        /// <summary>
        /// Fetches the event platform keyed by the channel's string form and subscribes this view
        /// to it.
        /// </summary>
        public void SetChannelId(Guid guid)
        {
            channel = guid;
            eventPlatform = eventPlatformFactory.FetchEventPlatform(channel.ToString());
            SubScribeOnEventPlatformMessage();

        }
        /// <summary>
        /// Removes the handler before adding it, so repeated calls do not stack the same handler on
        /// that platform.
        /// </summary>
        public void SubScribeOnEventPlatformMessage()
        {
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }

            eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        /// <summary>
        /// Messages on the channel are received but ignored.
        /// </summary>
        private void OnEventPlatformMessage(Object obj)
        {

        }

        #endregion

        /// <summary>
        /// The account comes from the selected item's Tag. If the Tag is not a TradingAccount, the
        /// account becomes null, and btn_sendOrder_Click then does nothing.
        /// </summary>
        private void comboBox_tradingAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_tradingAccount.SelectedItem == null)
                {
                    return;
                }
                var comboBoxItem = comboBox_tradingAccount.SelectedItem as ComboBoxItem;
                viewModel.SelectTradingAccount = comboBoxItem.Tag as TradingAccount;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void comboBox_newTradingAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_newTradingAccount.SelectedItem == null)
                {
                    return;
                }
                var comboBoxItem = comboBox_newTradingAccount.SelectedItem as ComboBoxItem;
                viewModel.NewSelectTradingAccount = comboBoxItem.Tag as TradingAccount;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// First zeroes the quantities and resets the order-diff step to 1, so a cleared selection
        /// (index -1) leaves everything at zero. Long or short is decided by whether the item text
        /// contains the localized "long" label. For example, a long item with LongAvailable 5 sets
        /// AvailableQty and Qty to 5. The step then takes the instrument's tick size, such as
        /// "0.2", and stays at 1 if that text does not parse.
        /// </summary>
        private void comboBox_position_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int setIncrement = 1;
            try
            {
                viewModel.QtyType = (int)Puzzle.Predefine.Enum.Services.Order.PositionTypeEnum.NA;
                viewModel.SumQty = 0;
                viewModel.AvailableQty = 0;
                viewModel.Qty = 0;
                decimalUpDown_orderDiff.Increment = setIncrement;
                if (viewModel.PositionIndex >= 0)
                {
                    var cbi = viewModel.PositionList[viewModel.PositionIndex];
                    var position = cbi.Tag as Position;
                    viewModel.PositionSymbolName = symbolInfoService.GetSymbolInfo(position.Symbol).SymbolName;
                    viewModel.PositionShortName = symbolInfoService.GetSymbolInfo(position.Symbol).ShortName;
                    if (cbi.Content.ToString().Contains(Func.GetResource("PositionTrans.Long", "多头").ToString()))
                    {
                        viewModel.QtyType = (int)Puzzle.Predefine.Enum.Services.Order.PositionTypeEnum.Long;
                        viewModel.SumQty = position.SumLongQty;
                        viewModel.AvailableQty = position.LongAvailable;
                        viewModel.Qty = position.LongAvailable;
                    }
                    else
                    {
                        viewModel.QtyType = (int)Puzzle.Predefine.Enum.Services.Order.PositionTypeEnum.Short;
                        viewModel.SumQty = position.SumShortQty;
                        viewModel.AvailableQty = position.ShortAvailable;
                        viewModel.Qty = position.ShortAvailable;
                    }
                    if (decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(position.Symbol).TickSize, out decimal d))
                    {
                        decimalUpDown_orderDiff.Increment = d;
                    }
                }
                // The target list is rebuilt from the new source position, then the description
                // text is refreshed.
                viewModel.SetNewPositionList();
                viewModel.SetDescription();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The target item's Tag is a SymbolInfoBase. It is stored whole because the view model
        /// needs it, and its names are copied out for display.
        /// </summary>
        private void comboBox_newPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (viewModel.NewPositionIndex >= 0)
                {
                    var symbolInfo = viewModel.NewPositionList[viewModel.NewPositionIndex].Tag as SymbolInfoBase;
                    viewModel.NewSymbolInfo = symbolInfo;
                    viewModel.NewPositionSymbolName = symbolInfo.SymbolName;
                    viewModel.NewPositionShortName = symbolInfo.ShortName;
                }
                viewModel.SetDescription();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Assigns a channel only on the first load; later loads keep the channel already set.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (channel == Guid.Empty)
                {
                    SetChannelId(this.TryGetChannel());
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Any change clears Interval and OrderDiff. Index 0 shows the interval input and hides the
        /// basis hint; every other index shows the price-difference input and the hint. The null
        /// checks cover calls made during XAML loading, before the named elements exist.
        /// </summary>
        private void comboBox_orderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (viewModel != null)
                {
                    viewModel.Interval = 0;
                    viewModel.OrderDiff = 0;
                }
                if(viewModel != null && viewModel.OrderTypeIndex == 0)
                {
                    // Queued at ContextIdle, so it runs after the dispatcher has finished
                    // higher-priority work such as layout and loading.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                    {
                        if(grid_basisMessage != null)
                        {
                            grid_basisMessage.Visibility = Visibility.Hidden;
                        }
                    }));
                    if (textBox_interval != null && textBox_orderDiff != null)
                    {
                        textBox_interval.Visibility = Visibility.Visible;
                        textBox_orderDiff.Visibility = Visibility.Collapsed;
                        intUpDown_interval.Visibility = Visibility.Visible;
                        decimalUpDown_orderDiff.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                    {
                        if (grid_basisMessage != null)
                        {
                            grid_basisMessage.Visibility = Visibility.Visible;
                        }
                    }));
                    if (textBox_interval != null && textBox_orderDiff != null)
                    {
                        textBox_interval.Visibility = Visibility.Collapsed;
                        textBox_orderDiff.Visibility = Visibility.Visible;
                        intUpDown_interval.Visibility = Visibility.Collapsed;
                        decimalUpDown_orderDiff.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Each failed check returns without any message: no view model, quantity not above zero, a
        /// missing account on either side, or no source or target position.
        /// </summary>
        private void btn_sendOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (viewModel == null)
                {
                    return;
                }
                if (viewModel.Qty <= 0)
                {
                    return;
                }
                if (viewModel.SelectTradingAccount == null)
                {
                    return;
                }
                if (viewModel.NewSelectTradingAccount == null)
                {
                    return;
                }
                if (viewModel.PositionIndex < 0)
                {
                    return;
                }
                if (viewModel.NewPositionIndex < 0)
                {
                    return;
                }
                // The confirm dialog appears while the flag reads "1", which is also the default
                // when the key is absent.
                if (TCoreAPI.Util.ReadString("PositionTrans", "ShowConfirmWindow", "1", user_setting_file) == "1")
                {
                    ConfirmWindow cfm = new ConfirmWindow(viewModel);
                    cfm.Owner = Window.GetWindow(this);
                    cfm.ShowDialog();
                    // Ticking "do not show" saves "0" whether the user confirmed or cancelled.
                    if (cfm.checkBox_doNotShow.IsChecked == true)
                    {
                        TCoreAPI.Util.WriteString("PositionTrans", "ShowConfirmWindow", "0", user_setting_file, "utf-8");
                    }
                    // DialogResult is null when the dialog is closed with its title-bar button, so
                    // that case sends nothing.
                    if (cfm.DialogResult.HasValue && cfm.DialogResult.Value == true)
                    {
                        viewModel.SendOrder();
                    }
                }
                else
                {
                    viewModel.SendOrder();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Shown unless ShowReportMessage is "0"; the default is empty, so the message appears
        /// until the user opts out. Inserts a row with a label and a clickable report name into the
        /// Grid that contains dialog.txtBlock1. It hides the No button and shows the opt-out check
        /// box.
        /// </summary>
        public void ShowMessage()
        {
            if (TCoreAPI.Util.ReadString("PositionTrans", "ShowReportMessage", "", user_setting_file) == "0")
            {
                return;
            }
            dialog = new DialogWindow(false);
            dialog.btn_no.Visibility = Visibility.Collapsed;
            dialog.checkBox.Visibility = Visibility.Visible;
            dialog.checkBox.HorizontalAlignment = HorizontalAlignment.Center;
            dialog.checkBox.Content = Func.GetResource("PositionTrans.Order.DoNotShow", "不再提醒").ToString();

            TextBlock detailInfoLabel = new TextBlock();
            detailInfoLabel.Text = Func.GetResource("PositionTrans.DetailInfoIn", "详细信息展示在").ToString();
            detailInfoLabel.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;

            TextBlock reportViewLink = new TextBlock();
            reportViewLink.Text = GetSpreadReportViewName();
            reportViewLink.Margin = new Thickness(3, 0, 0, 0);
            reportViewLink.Foreground = Brushes.DarkOrange;
            reportViewLink.Cursor = Cursors.Hand;
            reportViewLink.MouseDown += TextBlock2_MouseDown;

            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.Children.Add(detailInfoLabel);
            stackPanel.Children.Add(reportViewLink);
            stackPanel.VerticalAlignment = VerticalAlignment.Center;
            stackPanel.HorizontalAlignment = HorizontalAlignment.Center;
            ((dialog.txtBlock1.Parent) as Grid).Children.Add(stackPanel);

            dialog.Owner = Window.GetWindow(this);
            dialog.ShowInTaskbar = true;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
            if (dialog.checkBox.IsChecked == true)
            {
                Util.WriteString("PositionTrans", "ShowReportMessage", "0", user_setting_file, "utf-8");
            }
        }

        /// <summary>
        /// Asks the widget-utility channel to open the spread report widget. Setting DialogResult
        /// then closes the message dialog opened by ShowMessage.
        /// </summary>
        private void TextBlock2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var openReportArgs = new OpenWidgetEventPlatformArgs(this);            
            openReportArgs.Args = MenuGroupItems.SpreadReport;
            openReportArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannelEnum_WIDGET_UTILITY);
            eventPlatformFactory.FetchEventPlatform(openReportArgs.EventPlatformChannel).Publish(openReportArgs);
            dialog.DialogResult = true;
        }

        /// <summary>
        /// Scans widget_menu.txt in the culture folder, skipping blank lines and lines starting
        /// with "//" or "[". It splits each trimmed line on commas; for example,
        /// "SpreadReportView,Spread Report" yields "Spread Report". If the file is missing or has
        /// no such line, the result is empty.
        /// </summary>
        private string GetSpreadReportViewName()
        {
            if(string.IsNullOrEmpty(SpreadReportViewName))
            {
                string file = Prop.AppCulturePath + "widget_menu.txt";
                if (File.Exists(file))
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // The prefix checks run on the untrimmed line, while the split below
                            // uses the trimmed one.
                            if (line.Trim() != "" && !line.StartsWith("//") && !line.StartsWith("["))
                            {
                                string[] split = line.Trim().Split(',');
                                if (split.Length > 1)
                                {
                                    if (split[0] == "SpreadReportView")
                                    {
                                        SpreadReportViewName = split[1];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return SpreadReportViewName;
        }
    }
}
