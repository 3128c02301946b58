using System.Windows;
using System.Windows.Controls;

namespace Puzzle.Predefine.Interfaces.Infrastructure.Style
{
    /// <summary>
    /// The current skin's styles and templates.
    /// </summary>
    public interface IStyleManager
    {
        ResourceDictionary GetResourceDictionary();
        ControlTemplate GetControlTemplate(string key);
    }
}
