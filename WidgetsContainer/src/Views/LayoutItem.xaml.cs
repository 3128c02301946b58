using System.Windows.Controls;

namespace WidgetsContainer.Views
{
    /// <summary>One saved layout or page in the layout dialog's list: its name and a delete button (Tag: the name).</summary>
    public partial class LayoutItem : UserControl
    {
        public LayoutItem()
        {
            InitializeComponent();
        }
    }
}
