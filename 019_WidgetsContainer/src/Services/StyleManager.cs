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
        /// <summary>The skin once loaded (kept as object, so the workspace's start registers this class where WPF is absent).</summary>
        private object skin;

        public ResourceDictionary GetResourceDictionary()
        {
            return (ResourceDictionary)(skin ?? (skin = new ResourceDictionary { Source = new Uri("pack://application:,,,/WidgetsContainer;component/src/Services/WorkspaceSkin.xaml") }));
        }

        public ControlTemplate GetControlTemplate(string key)
        {
            return GetResourceDictionary()[key] as ControlTemplate;
        }
    }
}
