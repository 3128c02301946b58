using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WidgetsContainer.Views;

namespace WidgetsContainer.Services
{
    /// <summary>
    /// Keeps the MenuContext each module registers under its group and index, and builds the workspace's
    /// widget menu from them: one item per group, its entries in index order, each entry's Tag and DataContext its
    /// context (the favourites' star, save and load read the DataContext).
    /// </summary>
    public class MenuManager : IMenuManager
    {
        /// <summary>
        /// The widgets whose view opens in one of several modes, its start-up parameter, as the workspace's permission
        /// keys "QueryHistoryOrderView,1"/",2" and "QueryDeliver,0"/",1" name them (PositionTracker's all-positions mode is its "1"): one entry a mode, with its default header.
        /// </summary>
        private static readonly Dictionary<string, string[][]> viewModes = new Dictionary<string, string[][]>
        {
            ["QueryHistoryOrderView"] = new[] { new[] { "1", "History Orders" }, new[] { "2", "History Fills" } },
            ["QueryDeliver"] = new[] { new[] { "0", "Statement" }, new[] { "1", "Deposits and Withdrawals" } },
            ["QueryRiskView"] = new[] { new[] { "0", "Risk History" }, new[] { "1", "Risk" } },
            ["PositionTrackerView"] = new[] { new[] { null, "PositionTrackerView" }, new[] { "1", "All Positions" } },
            ["QuikVol"] = new[] { new[] { "3", "Straddle Premium by Month" }, new[] { "4", "ATM IV Trend" }, new[] { "5", "Straddle Time Value Trend" }, new[] { "6", "Underlying Trend" } },
        };

        private readonly SortedDictionary<MenuGroup, SortedDictionary<int, MenuContext>> groups = new SortedDictionary<MenuGroup, SortedDictionary<int, MenuContext>>();

        public void UpdateMenuItem(MenuGroup group, int menuGroupItemIndex, MenuContext context)
        {
            lock (groups)
            {
                if (!groups.TryGetValue(group, out SortedDictionary<int, MenuContext> items))
                {
                    items = new SortedDictionary<int, MenuContext>();
                    groups[group] = items;
                }
                items[menuGroupItemIndex] = context;
            }
        }

        public void UpdateMenuItem(MenuGroup group, MenuGroupItems menuGroupItem, MenuContext context)
        {
            UpdateMenuItem(group, (int)menuGroupItem, context);
        }

        public MenuContext GetMenuContext(MenuGroupItems item)
        {
            return GetAllMenuContext().FirstOrDefault(context => context.WidgetType == item);
        }

        /// <summary>Every registered context, by group and then by index.</summary>
        public IEnumerable<MenuContext> GetAllMenuContext()
        {
            lock (groups)
            {
                return groups.Values.SelectMany(items => items.Values).ToList();
            }
        }

        /// <summary>The menu items of the workspace; a click on an entry raises onClick with the entry as sender.</summary>
        public object MakeMenu(Delegate onClick, ILanguageSupport languageSupport)
        {
            List<MenuItem> menu = new List<MenuItem>();
            lock (groups)
            {
                foreach (KeyValuePair<MenuGroup, SortedDictionary<int, MenuContext>> group in groups)
                {
                    MenuItem groupItem = new MenuItem { Header = Translate(languageSupport, "WidgetsContainer.Menu." + group.Key, group.Key.ToString()) };
                    foreach (MenuContext context in group.Value.Values)
                    {
                        if (!viewModes.TryGetValue(context.ControlName ?? "", out string[][] modes))
                        {
                            modes = new[] { new[] { null, context.WindowTitle } };
                        }
                        foreach (string[] mode in modes)
                        {
                            string header = Translate(languageSupport, mode[0] == null ? context.ControlName : context.ControlName + "," + mode[0], mode[1]);
                            if (mode[0] != null)
                            {
                                // The workspace opens an entry with the start-up parameter its header maps to.
                                WidgetsContainerControl.dict_StartUpParam[header] = mode[0];
                            }
                            MenuItem entry = new MenuItem { Header = header, Tag = context, DataContext = context };
                            entry.AddHandler(MenuItem.ClickEvent, onClick);
                            groupItem.Items.Add(entry);
                        }
                    }
                    menu.Add(groupItem);
                }
            }
            return menu;
        }

        private static string Translate(ILanguageSupport languageSupport, string key, string fallback)
        {
            string text = languageSupport?.GetString(key);
            return string.IsNullOrEmpty(text) ? fallback : text;
        }
    }

    /// <summary>Hands out the menu managers by menu name; the workspace's widget menu is the main menu.</summary>
    public class MenuManagerFactory : IMenuManagerFactory
    {
        private const string MainMenuName = "MainMenu";
        private readonly ConcurrentDictionary<string, MenuManager> managers = new ConcurrentDictionary<string, MenuManager>();

        public string GetMainMenuName()
        {
            return MainMenuName;
        }

        public IMenuManager FetchMenuManager(string menuName = null)
        {
            return managers.GetOrAdd(menuName ?? MainMenuName, name => new MenuManager());
        }
    }
}
