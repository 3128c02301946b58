using System;
using System.Windows;
using Puzzle.Predefine.Domains.Menu;

namespace Puzzle.Predefine.Domains.WidgetContainer
{
    /// <summary>
    /// A widget the container hands to an MDI window to add as a tab.
    /// </summary>
    public class AddWidgetData
    {
        public FrameworkElement Widget { get; set; }
        public Guid Guid { get; set; }
        public MenuContext MenuContext { get; set; }
        public bool NeedSelectAfterAdd { get; set; }
    }
}
