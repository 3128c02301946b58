/*
 * Code-behind for a templated dialog window. After the template loads, it wires the template's
 * close button and title bar. The confirm and cancel handlers close the window with DialogResult
 * set to true or false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuikVol.Views
{
    public partial class ChartSettingView
    {
        #region Constructors
        public ChartSettingView()
        {
            InitializeComponent();
        }
        #endregion
        #region Override Methods
        public override void OnApplyTemplate()
        {
            // Either part may be missing from the template; each is hooked only if found, so a
            // missing part just loses its close or drag behaviour.
            var buttonClose = GetTemplateChild("PART_Close") as Button;
            var border = GetTemplateChild("PART_TITLEBAR") as Border;
            if (buttonClose != null)
            {
                buttonClose.Click += objBtnClose_Click;
            }
            if (border != null)
            {
                border.MouseLeftButtonDown += objBorder_MouseLeftButtonDown;
            }
        }
        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by its title bar; DragMove needs the left button held
            // down, which this event provides.
            DragMove();
        }

        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so a ShowDialog caller gets false, the same as
            // cancelling.
            this.Close();
        }

        private void OnDetermine(object sender, RoutedEventArgs e)
        {
            // OnDetermine reports true to the ShowDialog caller and OnCancel reports false.
            this.DialogResult = true;
            this.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        #endregion
    }
}
