using Prism.Mvvm;
using WidgetsContainer.Views;

namespace WidgetsContainer.ViewModels
{
    /// <summary>The layout/page dialog: the name typed for a new one and the one picked in the list.</summary>
    public class LayoutSettingWindowViewModel : BindableBase
    {
        private string newLayoutName = "";
        private LayoutItem selectLayout;

        public string NewLayoutName { get { return newLayoutName; } set { SetProperty(ref newLayoutName, value); } }
        public LayoutItem SelectLayout { get { return selectLayout; } set { SetProperty(ref selectLayout, value); } }
    }
}
