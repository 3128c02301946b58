using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// Stands in a tab for a widget that is not shown yet: it keeps the widget, its menu entry, the window and
    /// arguments it was opened with, and its saved settings, and puts the widget in place when the tab is shown.
    /// </summary>
    public class TempWidget : ContentControl, ITempWidget
    {
        private string settingString;

        public TempWidget(FrameworkElement realContent, MenuContext menuContext)
        {
            RealContent = realContent;
            RealMenuContext = menuContext;
        }

        public FrameworkElement RealContent { get; }
        public MenuContext RealMenuContext { get; }
        public string TabTitle { get; set; }
        public object MdiWindow { get; set; }
        public object WidgetArgs { get; set; }

        /// <summary>Shows the widget and hands it the window and arguments it was opened with, and its settings.</summary>
        public void SetNewTabParameterToContent()
        {
            Content = RealContent;
            if (RealContent is IAddNewTabWidget addNewTab && MdiWindow is IMdiWindow mdiWindow)
            {
                addNewTab.SetNewTabParameter(mdiWindow, WidgetArgs);
            }
            if (settingString != null && RealContent is IMasterWidget widget)
            {
                widget.SetSettingString(settingString);
            }
        }

        public string GetSettingString()
        {
            return settingString ?? (RealContent as IMasterWidget)?.GetSettingString();
        }

        public void SetSettingString(string setting)
        {
            settingString = setting;
        }
    }
}
