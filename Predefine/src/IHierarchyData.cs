using System.Collections.Generic;

namespace Puzzle.Predefine
{
    /// <summary>
    /// A row that sits in a parent/child tree a grid shows expanded or collapsed.
    /// </summary>
    public interface IHierarchyData<T>
    {
        T Parent { get; set; }
        List<T> Children { get; set; }
        int iLevel { get; set; }
        bool bIsExpanded { get; set; }
        bool bIsVisible { get; set; }
    }
}
