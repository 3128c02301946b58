using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using System.Windows.Controls;
using WidgetsContainer.ViewModels;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Created by the workspace start once the modules are initialized: takes the menu and the global
        /// setting from the container and builds the markup; the rest is set up when the control is loaded.
        /// </summary>
        public WidgetsContainerControl()
        {
            self = this;
            menuManagerFactory = WidgetsContainerModule.ContainerProvider.Resolve<IMenuManagerFactory>();
            _gobalSetting = WidgetsContainerModule.ContainerProvider.Resolve<IGobalSetting>();
            viewModel = new WidgetsContainerControlViewModel();
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
