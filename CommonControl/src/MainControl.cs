using System;
using System.Linq;
using System.Windows;

namespace CommonControl
{
    /// <summary>
    /// Sets up the shared controls for the app that creates it: its string resources join the
    /// application's resources, and the double-click-to-maximise setting is taken over.
    /// </summary>
    public class MainControl
    {
        public static bool IsDoubleClickToMaximize { get; set; } = true;

        public MainControl(bool loadResources, bool doubleClickToMaximize)
        {
            IsDoubleClickToMaximize = doubleClickToMaximize;
            Application app = Application.Current;
            if (!loadResources || app == null)
            {
                return;
            }
            Uri strings = new Uri("pack://application:,,,/CommonControl;component/src/Resources/Strings.xaml");
            if (!app.Resources.MergedDictionaries.Any(d => d.Source == strings))
            {
                app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = strings });
            }
        }
    }
}
