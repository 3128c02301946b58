/*
 * Empty user control whose only logic is loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteGroupItem.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteGroupItem : UserControl
    {
        public QuoteGroupItem()
        {
            InitializeComponent();
        }

    }
}
