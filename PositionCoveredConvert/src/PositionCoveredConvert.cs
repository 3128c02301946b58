/*
 * Defines the row object shown in the position grid and the Prism module that wires the feature
 * into the application. PositionData copies the short side of an order-service Position and raises
 * a change notification for each field. When its sell availability or covered count changes while
 * it is the selected row, it asks its owning view model to recompute button states and quantity
 * limits. PositionCoveredConvertModule fills static service references once, registers the view
 * with its region and updates the report menu entry that opens it. The view model reads
 * OrderService from these statics, so OnInitialized has to run before the view model is built.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.ComponentModel;

namespace PositionCoveredConvert
{
    /// <summary>
    /// Each instance is bound as one grid row and keeps a back reference to the view model that
    /// owns the collection.
    /// </summary>
    public class PositionData : INotifyPropertyChanged
    {
        /// <summary>
        /// Read by the ShortAvailable and Covered setters, which dereference it.
        /// </summary>
        private ViewModels.PositionCoveredConvertViewModel viewModel;
        public event PropertyChangedEventHandler PropertyChanged;
        private object _dataobj;
        private string _BrokerID;
        private string _AccountID;
        private string _ShowAccount;
        private string _Symbol;
        private string _Product;
        private string _ProductShowName;
        private string _Exchange;
        private string _HedgeFlag;
        private int _Side;
        private int _Qty;
        private int _ShortAvailable;
        private int _Covered;
        private string _FloatProfitByDateString;
        private string _FloatProfitByTradeString;


        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// viewModel is stored before any property is assigned because the ShortAvailable and
        /// Covered setters read it. A null view model throws there as soon as either value differs
        /// from zero.
        /// </summary>
        public PositionData(Puzzle.Predefine.Domains.Services.Order.Position p, ViewModels.PositionCoveredConvertViewModel _viewModel)
        {
            _dataobj = this;
            this.viewModel = _viewModel;
            this.Symbol = p.Symbol;
            this.BrokerID = p.BrokerID;
            this.AccountID = p.AccountID;

            this.Product = p.Product;
            this.ProductShowName = p.ProductShowName;
            this.ShowAccount = p.ShowAccount;
            Exchange = p.Exchange;
            // Only the short-side fields of the Position are copied: quantity, availability,
            // covered count and floating profit.
            Qty = p.SumShortQty;
            ShortAvailable = p.ShortAvailable;
            Covered = p.Covered;
            HedgeFlag = p.HedgeFlag;
            FloatProfitByDateString = p.ShortFloatProfitByDateString;
            FloatProfitByTradeString = p.ShortFloatProfitByTradeString;
            
            // Rows are fixed to Sell here and Update never changes Side, so BuySell shows the sell
            // text unless Side is set elsewhere.
            this.Side = (int)Puzzle.Predefine.Domains.Side.Sell;
        }

        /// <summary>
        /// Refreshes only the quantity, hedge flag and profit fields; identity fields set by the
        /// constructor stay as they were.
        /// </summary>
        public void Update(Puzzle.Predefine.Domains.Services.Order.Position p)
        {
            Qty = p.SumShortQty;
            ShortAvailable = p.ShortAvailable;
            Covered = p.Covered;
            HedgeFlag = p.HedgeFlag;
            FloatProfitByDateString = p.ShortFloatProfitByDateString;
            FloatProfitByTradeString = p.ShortFloatProfitByTradeString;
            
        }

        #region Binding字段
        /// <summary>
        /// Always reads as empty and ignores writes.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
                return;
            }
        }
        /// <summary>
        /// Returns the row itself, as set in the constructor.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }
        public string BrokerID
        {
            set
            {
                // Same pattern in every setter: an equal value returns early, so a repeated update
                // raises no PropertyChanged.
                if (this._BrokerID == value) { return; }
                this._BrokerID = value;
                this.Notify("BrokerID");
            }
            get
            {
                return this._BrokerID;
            }
        }
        public string AccountID
        {
            set
            {
                if (this._AccountID == value) { return; }
                this._AccountID = value;
                this.Notify("AccountID");
            }
            get
            {
                return this._AccountID;
            }
        }
        public string ShowAccount
        {
            set
            {
                if (this._ShowAccount == value) { return; }
                this._ShowAccount = value;
                this.Notify("ShowAccount");
            }
            get
            {
                return this._ShowAccount;
            }
        }
        public string Symbol
        {
            set
            {
                if (this._Symbol == value) { return; }
                this._Symbol = value;
                this.Notify("Symbol");
            }
            get
            {
                return this._Symbol;
            }
        }
        public string Product
        {
            set
            {
                if (this._Product == value) { return; }
                this._Product = value;
                this.Notify("Product");
            }
            get
            {
                return this._Product;
            }
        }
        public string ProductShowName
        {
            set
            {
                if (this._ProductShowName == value) { return; }
                this._ProductShowName = value;
                this.Notify("ProductShowName");
            }
            get
            {
                return this._ProductShowName;
            }
        }
        public string Exchange
        {
            set
            {
                if (this._Exchange == value) { return; }
                this._Exchange = value;
                this.Notify("Exchange");
            }
            get
            {
                return this._Exchange;
            }
        }
        public string HedgeFlag
        {
            set
            {
                if (this._HedgeFlag == value) { return; }
                this._HedgeFlag = value;
                this.Notify("HedgeFlag");
                this.Notify("AvailableQty");
            }
            get
            {
                return this._HedgeFlag;
            }
        }
        public int Side
        {
            set
            {
                if (this._Side == value) { return; }
                this._Side = value;
                this.Notify("Side");
                // BuySell is derived from Side, so its binding is refreshed too.
                this.Notify("BuySell");
            }
            get
            {
                return this._Side;
            }
        }
        public string BuySell
        {
            get
            {
                // Compares against the integer value of the Buy member; any other Side value shows
                // the sell text.
                if (this.Side == (int)Puzzle.Predefine.Domains.Side.Buy)
                    return I4Framework.Func.GetResource("PositionCoveredConvert.Buy", (object)"买　").ToString();
                else
                    return I4Framework.Func.GetResource("PositionCoveredConvert.Sell", (object)"　卖").ToString();
            }
            // Writes are ignored; the text always comes from Side.
            set
            {
                return;
            }
        }

        public int Qty
        {
            set
            {
                if (this._Qty == value) { return; }
                this._Qty = value;
                this.Notify("Qty");
            }
            get
            {
                return this._Qty;
            }
        }
        /// <summary>
        /// Computed as ShortAvailable minus Covered, e.g. 10 and 3 give 7. Nothing here stops it
        /// going negative when Covered exceeds ShortAvailable.
        /// </summary>
        public int AvailableQty
        {
            get
            {
                return this.ShortAvailable - this.Covered;
            }
            set
            {
                return;
            }
        }
        public int ShortAvailable
        {
            set
            {
                if (this._ShortAvailable == value) { return; }
                this._ShortAvailable = value;
                this.Notify("ShortAvailable");
                // AvailableQty depends on this value, so its binding is notified as well.
                this.Notify("AvailableQty");

                this.Notify("AvailableQty");

                // Only the selected row drives the convert buttons, so other rows skip the
                // recompute. The recompute runs on whichever thread invoked this setter.
                if (this.viewModel.SelectedData == this)
                    this.viewModel.SetButtonEnableAndMaxQty();

            }
            get
            {
                return this._ShortAvailable;
            }
        }
        public int Covered
        {
            set
            {
                if (this._Covered == value) { return; }
                this._Covered = value;
                this.Notify("Covered");
                // Covered also feeds AvailableQty and MaxCovered in the view model, hence the
                // extra notification and the recompute for the selected row.
                this.Notify("AvailableQty");

                this.Notify("AvailableQty");

                if (this.viewModel.SelectedData == this)
                    this.viewModel.SetButtonEnableAndMaxQty();

            }
            get
            {
                return this._Covered;
            }
        }
        public string FloatProfitByDateString
        {
            set
            {
                if (this._FloatProfitByDateString == value) { return; }
                this._FloatProfitByDateString = value;
                this.Notify("FloatProfitByDateString");
            }
            get { return this._FloatProfitByDateString; }
        }
        public string FloatProfitByTradeString
        {
            set
            {
                if (this._FloatProfitByTradeString == value) { return; }
                this._FloatProfitByTradeString = value;
                this.Notify("FloatProfitByTradeString");
            }
            get { return this._FloatProfitByTradeString; }
        }
        #endregion
    }
    /// <summary>
    /// Prism module whose static properties serve as the shared service references for this
    /// feature.
    /// </summary>
    public class PositionCoveredConvertModule : IModule
    {
        /// <summary>
        /// Every setter is private and is filled only in OnInitialized.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each null check means the first initialization wins; later calls keep the existing
            // instances.
            if (ContainerProvider == null)
                ContainerProvider = containerProvider;
            if (OrderService == null)
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            // QuoteService comes from the global CommonServiceLocator rather than from the
            // container passed in.
            if (QuoteService == null)
                QuoteService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            if (AccountService == null)
                AccountService = ContainerProvider.Resolve<IAccountService>();
            if (CommonLogs == null)
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            if (SymbolInfoService == null)
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
            if (EventPlatformFactory == null)
                EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();

            // Uses the provider passed to this call, not the stored static one.
            var regionManager = containerProvider.Resolve<IRegionManager>();
            // This region name must match RegionName in the menu context below, or the menu entry
            // opens a region with no registered view.
            regionManager.RegisterViewWithRegion("ContentRegionPositionCoveredConvert", typeof(Views.PositionCoveredConvertView));
                       
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // Fetches the main menu by the name the factory reports.
            IMenuManager menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            //更新主菜单 
            menuManager.UpdateMenuItem(MenuGroup.Report, (int)MenuGroupItems.PositionCoveredConvert, new Puzzle.Predefine.Domains.Menu.MenuContext()
            {
                WindowTitle = "PositionCoveredConvert",
                MenuGroupItemIndex = (int)MenuGroupItems.PositionCoveredConvert,
                WidgetType = MenuGroupItems.PositionCoveredConvert,
                Group = MenuGroup.Report,
                RegionName = "ContentRegionPositionCoveredConvert",
                ControlName = "PositionCoveredConvert",
                Width = 800,
                Height = 400,
                MinWidth = 200,
                MinHeight = 200,
                Left = 0,
                Top = 0,
                RegionType = typeof(Views.PositionCoveredConvertView),
                RegionTypeGroup = "ReportGroup"
            });
            
        }

        /// <summary>
        /// Nothing is registered here; the module only resolves services in OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }
    }

}
