using System.Collections.Generic;
using System;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Interfaces.Menu
{
    /// <summary>
    /// Hands out the menu managers by menu name.
    /// </summary>
    public interface IMenuManagerFactory
    {
        string GetMainMenuName();
        IMenuManager FetchMenuManager(string menuName = null);
    }

    /// <summary>
    /// A menu modules add their items to; an item opens its widget from its MenuContext.
    /// </summary>
    public interface IMenuManager
    {
        void UpdateMenuItem(MenuGroup group, int menuGroupItemIndex, MenuContext context);
        void UpdateMenuItem(MenuGroup group, MenuGroupItems menuGroupItem, MenuContext context);
        MenuContext GetMenuContext(MenuGroupItems item);
        IEnumerable<MenuContext> GetAllMenuContext();
        /// <summary>
        /// Builds the menu items of the registered contexts; a click runs the given handler.
        /// </summary>
        object MakeMenu(Delegate onClick, ILanguageSupport languageSupport);
    }
}
