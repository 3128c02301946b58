using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Enum;
using WidgetsContainer;
using WidgetsContainer.Services;
using Xunit;

namespace FrontEnd.Tests.WidgetsContainerTests
{
    // The workspace's host services as the modules and WidgetsContainerControl call them.
    public class HostServicesTests
    {
        // A module registers its entry on the main menu by name (TimeAndSalesModule.OnInitialized); the workspace
        // reads the menu without a name (WidgetsContainerControl.MenuSetup InitializeMenu): both must reach the same entries,
        // listed by group and then by index.
        [Fact]
        public void MenuManager_returns_a_registered_context_by_widget_type_and_lists_entries_by_group_and_index()
        {
            var factory = new MenuManagerFactory();
            var moduleSide = factory.FetchMenuManager(factory.GetMainMenuName());
            var later = new MenuContext { ControlName = "B", WidgetType = MenuGroupItems.miViewName };
            var earlier = new MenuContext { ControlName = "A", WidgetType = MenuGroupItems.miSubViewName };
            var otherGroup = new MenuContext { ControlName = "C", WidgetType = MenuGroupItems.DeltaSpiritLevel };
            moduleSide.UpdateMenuItem(MenuGroup.mgRootName, (int)MenuGroupItems.miViewName, later);
            moduleSide.UpdateMenuItem(MenuGroup.mgRootName, MenuGroupItems.miSubViewName, earlier);
            moduleSide.UpdateMenuItem(MenuGroup.AlgoTrading, 5, otherGroup);

            var workspaceSide = factory.FetchMenuManager();
            Assert.Same(later, workspaceSide.GetMenuContext(MenuGroupItems.miViewName));
            Assert.Equal(new[] { "C", "A", "B" }, workspaceSide.GetAllMenuContext().Select(c => c.ControlName));
            Assert.Null(workspaceSide.GetMenuContext(MenuGroupItems.TechChart));
        }

        [Fact]
        public void MenuManager_replaces_the_entry_registered_again_under_the_same_group_and_index()
        {
            var manager = new MenuManager();
            manager.UpdateMenuItem(MenuGroup.mgRootName, 1, new MenuContext { ControlName = "old" });
            manager.UpdateMenuItem(MenuGroup.mgRootName, 1, new MenuContext { ControlName = "new" });

            Assert.Equal(new[] { "new" }, manager.GetAllMenuContext().Select(c => c.ControlName));
        }

        // MdiChild publishes on a channel named by the enum and subscribes by the same channel (MdiChild.AccountsAndChannels InitializeEventPlatform),
        // and widgets talk on the channel of their window's guid (MdiChild.MdiWindowApi).
        [Fact]
        public void EventPlatform_delivers_a_publish_to_the_subscribers_of_its_channel_only()
        {
            var factory = new EventPlatformFactory();
            var received = new List<string>();
            var other = new List<object>();
            Action<object> handler = o => received.Add((string)o);
            factory.FetchEventPlatform(EventPlatformChannelEnum.MultiWidgetChannel).Subscribe(handler);
            factory.FetchEventPlatform(Guid.NewGuid().ToString()).Subscribe(other.Add);

            factory.FetchEventPlatform(EventPlatformChannelEnum.MultiWidgetChannel.ToString()).Publish("open");
            factory.FetchEventPlatform(EventPlatformChannelEnum.MultiWidgetChannel).Unsubscribe(handler);
            factory.FetchEventPlatform(EventPlatformChannelEnum.MultiWidgetChannel).Publish("after");

            Assert.Equal(new[] { "open" }, received);
            Assert.Empty(other);
        }

        // The workspace reads its list of saved workspaces without a name (WidgetsContainerControl.WidgetOpening
        // InitializeWorkSpaceSettings); a saved one comes back, a store with none gives null and the workspace starts a new list.
        [Fact]
        public void ConfigStore_saves_settings_and_reads_them_back()
        {
            string root = Path.Combine(Path.GetTempPath(), "ws_config_" + Guid.NewGuid().ToString("N"));
            try
            {
                Assert.Null(new ConfigStore(root).GetPublicConfig<WorkSpaceSettings>());
                var settings = new WorkSpaceSettings { Last = "Trading" };
                settings.AllWorkSpace.Add("Default");
                settings.AllWorkSpace.Add("Trading");
                new ConfigStore(root).SavePublicConfig(settings, nameof(WorkSpaceSettings));

                var read = new ConfigStore(root).GetPublicConfig<WorkSpaceSettings>();

                Assert.Equal("Trading", read.Last);
                Assert.Equal(new[] { "Default", "Trading" }, read.AllWorkSpace);
            }
            finally
            {
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }

        private class Item : Puzzle.Predefine.Domains.Infrastructure.EPDedicatedEventBase
        {
            public override string Key { get; set; }
            public override object Value { get; set; }
            public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
        }

        // The trading services keep their work sets and stores on these queues (TCoreOrderService FeedReportReset, RenneTix
        // SetWorkSetAndStore): one queue per id, items run in feed order with the task registered for their type,
        // each queue keeps its own cache and all share one.
        [Fact]
        public void DedicatedEventService_runs_each_item_with_its_types_task_in_feed_order()
        {
            var factory = new DedicatedEventServiceFactory();
            var seen = new System.Collections.Concurrent.BlockingCollection<string>();
            Action<string, object, Dictionary<string, object>, Dictionary<string, object>> task = (key, value, own, shared) =>
            {
                own[key] = value;
                shared[key] = value;
                seen.Add(key + "=" + value + " own:" + own.Count + " shared:" + shared.Count);
            };
            var reports = factory.FetchDedicatedEventService("Report").AddTask("store", typeof(Item), task);
            Assert.Same(reports, factory.FetchDedicatedEventService("Report"));
            var quotes = factory.FetchDedicatedEventService("Quote").AddTask("store", typeof(Item), task);

            reports.Feed(new Item { Key = "a", Value = 1 });
            reports.Feed(new Item { Key = "b", Value = 2 });
            Assert.Equal("a=1 own:1 shared:1", seen.Take());
            Assert.Equal("b=2 own:2 shared:2", seen.Take());
            quotes.Feed(new Item { Key = "c", Value = 3 });
            Assert.Equal("c=3 own:1 shared:3", seen.Take());
        }
    }
}
