using System.Windows;

namespace WidgetsContainer.Views
{
    /// <summary>Where the workspace keeps what a new window is named for.</summary>
    public static class TempDbEnumType
    {
        public enum TempDbType
        {
            MDI
        }
    }

    /// <summary>Asks the name of a new workspace window; OK closes with DialogResult true.</summary>
    public partial class AddNewWindow : Window
    {
        public TempDbEnumType.TempDbType Type { get; }

        public AddNewWindow(TempDbEnumType.TempDbType type)
        {
            Type = type;
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
