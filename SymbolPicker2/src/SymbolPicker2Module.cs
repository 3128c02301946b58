/*
 * Hooks the symbol picker into a Prism host when the module initializes: it caches the symbol-info
 * and quote services in static properties, registers the picker view under a region named after
 * the SYMBOL_PICKER menu item, and updates that item in the main menu's Widget group to open the
 * view as a single-instance window. Type registration adds nothing.
 */
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using SymbolPicker2.Views;
using CommonServiceLocator;

namespace SymbolPicker2;

public class SymbolPicker2Module : IModule
{
    /// <summary>
    /// Static, so readable without the container; null until OnInitialized runs.
    /// </summary>
    public static ISymbolInfoService SymbolInfoService { get; private set; }
    public static IQuoteService QuoteService { get; private set; }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
        // The ??= keeps a quote service already set, while SymbolInfoService is re-resolved on
        // every call.
        QuoteService ??= ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();

        var region = containerProvider.Resolve<IRegionManager>();
        // The region name is the enum member's name, so the menu item and the region share one
        // key.
        region.RegisterViewWithRegion(MenuGroupItems.SYMBOL_PICKER.ToString(), typeof(Views.SymbolPickerView));

        var menuMgr = containerProvider.Resolve<IMenuManagerFactory>();
        var m1 = menuMgr.FetchMenuManager(menuMgr.GetMainMenuName());
        m1.UpdateMenuItem(MenuGroup.Widget, (int)MenuGroupItems.SYMBOL_PICKER, new MenuContext()
        {
            WindowTitle = "SymbolPickerView",
            Group = MenuGroup.Widget,
            // The widget SymbolSearch's search asks for when the "SYMSELECT" classification this picker browses exists.
            WidgetType = MenuGroupItems.StrategySymbolSearch,
            MenuGroupItemIndex = (int)MenuGroupItems.SYMBOL_PICKER,
            ControlName = "SymbolPickerView",
            Width = double.NaN,
            Height = 400,
            SingleInstance = true,
            RegionType = typeof(Views.SymbolPickerView),
            EnableMaximize = false
        });
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }
}
