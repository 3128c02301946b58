/*
 * Builds a Lite order box in a fixed order: controls exist after InitializeComponent, then the
 * view model becomes the data context, the price ladder gets its empty quote rows, and the grids
 * get their sources. After that it connects the event channels and registered messages, and it
 * applies the recorded grid visibility and saved column layout last, once the rows and bindings
 * exist.
 */
using FlashOrderBox.DataModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// The Lite box's constructor: the full box's constructor (FlashOrderBoxView.cs)
    /// for the members the Lite has. Prism resolves it with the event platform factory, as the full box.
    /// </summary>
    public partial class FlashOrderBoxLite
    {
        public FlashOrderBoxLite(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            // The static Singleton always points at the most recently constructed box.
            Singleton = this;

            m_txid = this.GetHashCode().ToString();

            viewModel = new FlashOrderBoxLiteViewModel();
            viewModel.view = this;
            DataContext = viewModel;

            InitializeAccountDataViewModel();
            InitializeQuoteSummaryDataViewModel();
            InitializeOrderSettingViewModel();

            // nGridDataCount starts at 13, so the ladder gets 13 rows. Each row starts with no
            // price, the colour indices shown and the box's font size (12 by default), and ini()
            // runs only after those values are set.
            for (int i = 0; i < this.nGridDataCount; i++)
            {
                QuoteDataViewModel qd = new QuoteDataViewModel(this);
                qd.Color_Bid = 3;
                qd.Color_Ask = 1;
                qd.Color_TBid = 19;
                qd.Font_Size = m_fontSize;
                qd.Color_TAsk = 18;
                qd.Highlightdigit = highlightdigit;
                qd.Symbol = Symbol;
                qd.Price = "";
                qd.PriceLong = 0;
                qd.ini();
                QuoteDataGridItemsSource.Add(qd);
            }

            _gobalSetting = FlashOrderBoxModule.GobalSetting;
            grid_order_setting.DataContext = OrderSetting;
            dataGrid_account.ItemsSource = accountDatas;

            // Until a symbol is chosen the tag is NoSymbolString, "FlashOrderBox", and this_tag
            // keeps it as text.
            Tag = NoSymbolString;
            this_tag = Tag.ToString();

            viewModel.NumberSetterControlViewModel.PropertyChanged += ViewModel_PropertyChanged;

            changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.FlashOrderBoxChangeSymbol2);
            // Only the order type matrix channel is subscribed here; the other two channels are
            // kept in fields.
            eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.FlashOrderBoxOrderTypeMatrix2).Subscribe(OnOrderTypeMatrixUpdate);
            SendStatisticsDataPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.FlashOrderBox_SendStatisticsData);

            SubscriptionEvent();

            UpdateFunctionVisibilityBySetting();

            close_timer.Tick += Close_timer_Tick;

            ContextMenu = CreateContextMenu();

            // The messages the Lite box unregisters when it closes (FlashOrderBoxLite.LifecycleAndQuantity.xaml.cs).
            I4Framework.Func.RegisterMessage(this, "FlashOrderBoxLite_ColumnVisible");
            I4Framework.Func.RegisterMessage(this, "FlashOrderBoxLite_ColumnOrder");
            I4Framework.Func.RegisterMessage(this, "CheckTradeCostResult");
            I4Framework.Func.RegisterMessage(this, "FlashOrderBoxLite_SyncOrderQty");
            I4Framework.Func.RegisterMessage(this, "FlashOrderBoxLite_ChangeShowOrderConfirmWindow");

            ChangeGridVisibleByRecord();
            RestoreColumnSetting();
        }
    }
}
