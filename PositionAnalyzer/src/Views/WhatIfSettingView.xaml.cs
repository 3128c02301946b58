using System.Windows;

namespace PositionAnalyzer.Views
{
    /// <summary>
    /// The what-if dialog: edits the copy of WhatIfSettingViewModel it is given as DataContext; OK returns true so
    /// the caller takes the copy, Cancel leaves the live settings as they were.
    /// </summary>
    public partial class WhatIfSettingView : Window
    {
        public WhatIfSettingView()
        {
            InitializeComponent();
        }

        private void OnDetermine(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
