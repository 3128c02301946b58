/*
 * Small dialog window with custom chrome. The template's close button closes it without a result,
 * the title bar lets the user drag it, and the confirm handler sets DialogResult to true. A caller
 * using ShowDialog can therefore tell confirmation apart from a plain close.
 */
using Puzzle.Interfaces.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PositionAnalyzer.Views
{
    /// <summary> OverlaySettingView.xaml 的互動邏輯</summary>
    public partial class OverlaySettingView : Window
    {
        public OverlaySettingView()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            var objBtnClose = GetTemplateChild("PART_Close") as Button;
            var objBorder = GetTemplateChild("PART_TITLEBAR") as Border;

            if (objBtnClose != null)
            {
                objBtnClose.Click += objBtnClose_Click;
            }

            if (objBorder != null)
            {
                objBorder.MouseLeftButtonDown += objBorder_MouseLeftButtonDown;
            }


        }
        /// <summary> Click Close Button </summary> 
        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();

        }
        /// <summary> Mouse Left Button Down </summary> 
        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnDetermine(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult gives a ShowDialog caller the value true. The explicit Close
            // follows it.
            DialogResult = true;
            Close();
        }
    }
}
