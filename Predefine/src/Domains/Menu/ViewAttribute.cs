using System;

namespace Puzzle.Predefine.Domains.Menu
{
    /// <summary>
    /// Marks a class as a widget view that a module registers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewAttribute : Attribute
    {
    }
}
