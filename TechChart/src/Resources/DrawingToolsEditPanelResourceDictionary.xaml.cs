/*
 * Code-behind for a resource dictionary whose handler marks mouse-down on the color picker popup
 * as handled, stopping further routing.
 */
namespace TechChart.Resources
{
    //
    // code behinde
    //
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class DrawingToolsEditPanelResourceDictionary : ResourceDictionary
    {
        private void popupColorPicker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
