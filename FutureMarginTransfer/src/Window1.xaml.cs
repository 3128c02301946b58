using System.Windows;

namespace FutureMarginTransfer
{
    /// <summary>
    /// The change-fund-password dialog btnModifyPassword_Click opens: it reads the old and new password, and OK
    /// closes it with DialogResult true.
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
