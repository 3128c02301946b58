/*
 * Code-behind for a user control whose content comes only from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace OptionTrader
{
    /// <summary>
    /// TargetEndDate.xaml 的互動邏輯
    /// </summary>
    public partial class TargetEndDate : UserControl
    {
        public TargetEndDate()
        {
            InitializeComponent();
        }
    }
}
