using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.Views;
using System.Collections.Generic;

namespace SymbolPicker
{
    /// <summary>
    /// The pickers' module: the quote service they share, and the exchanges the user has expanded in
    /// the option, futures and stock class trees (kept while the workspace runs, so a picker opens
    /// with the same exchanges expanded). The class pickers fill the search masks named by the widgets'
    /// MenuContext (MdiChildMaskRegionType), one picker a name.
    /// </summary>
    public class SymbolPickerModule : IModule
    {
        public static IQuoteService QuoteService { get; private set; }
        public static List<string> ListExchandedExchangeCode_OPT { get; } = new List<string>();
        public static List<string> ListExchandedExchangeCode_FUT { get; } = new List<string>();
        public static List<string> ListExchandedExchangeCode_STK { get; } = new List<string>();

        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (QuoteService == null)
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();

            // Options: TQuoteOrderBox (NONE), OptionChains, QuikVol, PositionAnalyzer, SpreadQuote, IntercommoditySpread's IV view (QuoteDepthRegion), OptionQuoteSheets, VolCurveManager/OptionSkew/VolatilityTrend2/VolatilityTrend
            // (DisplaySetting), OptionBreakdown, OptionsMatrix, and "Other", shared by PositionTracker and PositionMonitor (PositionMonitor looks its class up as an option).
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            foreach (MenuGroupItems mask in new[] { MenuGroupItems.NONE, MenuGroupItems.Menu_90006, MenuGroupItems.Widget_SyntheticOrder,
                MenuGroupItems.MGPQU_WIDGETMENU_INSTRUMENTCONTAINER, MenuGroupItems.Other, MenuGroupItems.SpreadQuote, MenuGroupItems.QuoteDepthRegion,
                MenuGroupItems.AccountMaskDefine, MenuGroupItems.DisplaySetting, MenuGroupItems.MENUMODULE_CUSTOMIZE_BEGIN, MenuGroupItems.ActiveChildMask })
                regionManager.RegisterViewWithRegion(mask.ToString(), typeof(OptionsClassTypeInfoPickerView));
            // Futures: FuturesMarketGrid (SeniorOption) and StockQuote (Window); options and futures: IntercommoditySpread (MdiChildMaskRegion).
            regionManager.RegisterViewWithRegion(MenuGroupItems.SeniorOption.ToString(), typeof(FuturesClassTypeInfoPickerView));
            regionManager.RegisterViewWithRegion(MenuGroupItems.Window.ToString(), typeof(FuturesClassTypeInfoPickerView));
            regionManager.RegisterViewWithRegion(MenuGroupItems.MdiChildMaskRegion.ToString(), typeof(FutOptClassTypeInfoPickerView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
