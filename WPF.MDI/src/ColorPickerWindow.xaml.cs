using System.Windows;

namespace WPF.MDI
{
    /// <summary>Picks a tab colour; OK closes with DialogResult true.</summary>
    public partial class ColorPickerWindow : Window
    {
        public ColorPickerWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
