/*
 * Registers SpreadSelectorControl as the view for the region named after MenuGroupItems.showflyer
 * once Prism initializes the module. It adds no container registrations of its own.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Enum.Menu;
using SpreadSelector.Views;

namespace SpreadSelector
{
    public class SpreadSelectorModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.showflyer.ToString(), typeof(SpreadSelectorControl));
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
