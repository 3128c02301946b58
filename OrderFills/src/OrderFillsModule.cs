/*
 * Puts the order-fills widget under the main menu's Tools group when the module initializes. It
 * also exposes the resolved event platform factory as a static property, which OrderFillsView uses
 * to fetch the event platform for each channel. OnInitialized must run before any OrderFillsView
 * is constructed, because the view's constructor reads that property. RegisterTypes adds nothing
 * to the container.
 */
using Prism.Ioc;
using Prism.Modularity;
using OrderFills.Views;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using System;

namespace OrderFills
{
    public class OrderFillsModule : IModule
    {
        static readonly Guid guid = Guid.NewGuid();
        public static IEventPlatformFactory EventPlatform { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Set once here with a private setter; reading it before this line runs yields null.
            EventPlatform = containerProvider.Resolve<IEventPlatformFactory>();

            ViewAttribute attribute = (ViewAttribute)Attribute.GetCustomAttribute(typeof(OrderFillsView), typeof(ViewAttribute));
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            // The entry is addressed by the Tools group and the integer value of
            // MenuGroupItems.OrderFillsView, and the context repeats both values.
            menuManager.UpdateMenuItem(MenuGroup.Tools, (int)MenuGroupItems.OrderFillsView, new MenuContext()
            {
                WindowTitle = "OrderFillsView",
                Group = MenuGroup.Tools,
                WidgetType = MenuGroupItems.OrderFillsView,
                MenuGroupItemIndex = (int)MenuGroupItems.OrderFillsView,
                ControlName = "OrderFillsView",
                Width = 800,
                Height = 600,
                MinWidth = 300,
                MinHeight = 200,
                RegionType = typeof(OrderFillsView),
                EnableFilterAccount = true
            });
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
