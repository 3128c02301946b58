/*
 * One entry of the opened-widgets list: it shows a title and keeps the widget it stands for, and
 * releasing the left mouse button over it asks the shared container instance to bring that
 * widget's window to the front.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WidgetsContainer.Views
{
    /// <summary>An entry of the opened-widgets list: a click brings its widget's window to the front.</summary>
    public partial class OpenedWidgetItem : UserControl
    {
        public string RegionType { get; }
        public string StartUpParam { get; set; } = "";
        public string widget_title { get; }
        public FrameworkElement Widget { get; private set; }
        public int Type { get; private set; }

        public OpenedWidgetItem(string regionType, string widgetTitle, string mdiChildTitle)
        {
            InitializeComponent();
            RegionType = regionType;
            widget_title = widgetTitle;
            // Falls back to the window title when the widget title is null or empty.
            text_title.Text = string.IsNullOrEmpty(widgetTitle) ? mdiChildTitle : widgetTitle;
        }

        /// <summary>Keeps the latest widget of this entry and its window's title.</summary>
        public void UpdateItem(FrameworkElement widget, string mdiChildTitle, int type)
        {
            // A null widget keeps the one already held.
            if (widget != null) Widget = widget;
            Type = type;
            // The window title replaces the text only while the entry has no widget title of its
            // own.
            if (string.IsNullOrEmpty(widget_title) && !string.IsNullOrEmpty(mdiChildTitle)) text_title.Text = mdiChildTitle;
        }

        private void OpenedWidgetItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Does nothing until UpdateItem has supplied a widget, or while no container instance
            // is set.
            if (Widget != null) WidgetsContainerControl.self?.ShowTopMdiChild(Widget, this);
        }
    }
}
