using System.Windows;

namespace WidgetsContainer.Views
{
    /// <summary>Asks whether closing the workspace hides it or closes it; OK closes with DialogResult true.</summary>
    public partial class CloseOptionWindow : Window
    {
        public CloseOptionWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
