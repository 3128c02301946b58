using System.Windows;

namespace WPF.MDI
{
    /// <summary>Renames a tab; OK closes with DialogResult true.</summary>
    public partial class RenameWindow : Window
    {
        public RenameWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
