using Prism.Mvvm;

namespace WidgetsContainer.ViewModels
{
    /// <summary>The data of a workspace's MDI container view: the name of the window it belongs to.</summary>
    public class MdiContainerViewModel : BindableBase
    {
        private string windowName;

        public string WindowName { get { return windowName; } set { SetProperty(ref windowName, value); } }
    }
}
