using System.Windows.Controls;

namespace WidgetsContainer.Views
{
    /// <summary>An entry of the list of the workspace's other windows; its Tag holds the window's process id.</summary>
    public class OpenedWindowListItem : UserControl
    {
    }
}
