/*
 * Prism module that, when initialized, registers the AutoHedge view as an item of the main menu's
 * algo-trading group. It gives the menu the window title, control name, default and minimum sizes
 * and the view type to host, and adds no container registrations.
 */
using Prism.Ioc;
using Prism.Modularity;
using AutoHedgeModule.Views;
using System;
using CommonServiceLocator;
using Prism.Regions;
using Puzzle.Predefine.Domains.Menu;
using System.Windows.Controls;
using System.Windows;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Predefine.Utilities;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Enum.Menu;

namespace AutoHedgeModule
{
    /// <summary>
    /// Looked up by Prism as a module; OnInitialized runs after RegisterTypes, so the services
    /// resolved there must already be registered by other modules or the shell.
    /// </summary>
    public class AutoHedgeModule : IModule
    {
        private static readonly Guid guid = Guid.NewGuid();

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var viewName = (ViewAttribute)Attribute.GetCustomAttribute(typeof(AutoHedgeView), typeof(ViewAttribute));
            var regionManager = containerProvider.Resolve<IRegionManager>();
            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();

            // The main menu manager is fetched by the factory's main-menu name. The same
            // AutoHedge_AutoHedgeView enum value is used as item index, widget type and
            // MenuGroupItemIndex, so all of them identify this view; the view opens at 600 by 300
            // and cannot shrink below 300 by 200.
            menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName()).
            UpdateMenuItem(
                    MenuGroup.AlgoTrading,
                    (int)MenuGroupItems.AutoHedge_AutoHedgeView,
                    new MenuContext()
                    {
                        WindowTitle = "AutoHedgeView",
                        Group = MenuGroup.AlgoTrading,
                        WidgetType = MenuGroupItems.AutoHedge_AutoHedgeView,
                        MenuGroupItemIndex = (int)MenuGroupItems.AutoHedge_AutoHedgeView,
                        ControlName = "AutoHedgeView",
                        Width = 600,
                        Height = 300,
                        MinWidth = 300,
                        MinHeight = 200,
                        RegionType = typeof(AutoHedgeView)
                    });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
