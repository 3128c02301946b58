// The Loaded handler that ConnectionWindow's constructor wires.
using System.Windows;

namespace APPManager.SystemManager
{
    public partial class ConnectionWindow
    {
        // On opening, the rows are sorted into the connected and not-connected lists and the grids sized to them.
        private void ConnectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDataStatus();
            UpdateDataGridHeight();
        }
    }
}
