using System;
using Puzzle.Predefine.Domains.Menu;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Everything the workspace needs to build a widget from its menu entry and place it.
    /// </summary>
    public class ResolveWidgetData
    {
        public MenuContext MenuContext { get; set; }
        public Guid Guid { get; set; }
        public object WidgetArgs { get; set; }
        public string TabTitle { get; set; }
        public bool IsSelect { get; set; }
        public int AddType { get; set; }
        public bool IsDetach { get; set; }
        public bool Topmost { get; set; }
        public string StartUpParam { get; set; }
    }
}
