using System;
using System.Windows;
using System.Windows.Controls;

using Puzzle.Predefine.Interfaces.Infrastructure.Style;

namespace WidgetsContainer.Services
{
    /// <summary>The workspace's skin, WorkspaceSkin.xaml: the styles the widgets share, which the workspace merges into the
    /// app's resources when it loads (WidgetsContainerControl.SetStyle), and the control templates the widgets ask for.</summary>
    public class StyleManager : IStyleManager
    {
        private ResourceDictionary skin;

        public ResourceDictionary GetResourceDictionary()
        {
            return skin ?? (skin = new ResourceDictionary { Source = new Uri("pack://application:,,,/WidgetsContainer;component/src/Services/WorkspaceSkin.xaml") });
        }

        public ControlTemplate GetControlTemplate(string key)
        {
            return GetResourceDictionary()[key] as ControlTemplate;
        }
    }
}
