/*
 * Code-behind for a user control whose five text blocks all take one shared QuoteTableVerticalData
 * object as their binding source.
 */
using System.Windows;
using System.Windows.Controls;

namespace OptionSheets
{
    /// <summary>
    /// DataGridForVertical.xaml 的交互逻辑
    /// </summary>
    public partial class DataGridForVertical : UserControl
    {
        /// <summary>
        /// Public, so owners can update this instance; the text blocks refresh through its change
        /// notifications.
        /// </summary>
        public QuoteTableVerticalData m_qtvd = new QuoteTableVerticalData();

        public DataGridForVertical()
        {
            InitializeComponent();

            Leftdate_TextBlock.DataContext = m_qtvd;
            Month_TextBlock.DataContext = m_qtvd;
            IV_TextBlock.DataContext = m_qtvd;
            EnddateTextBlock.DataContext = m_qtvd;
            IVDetail_TextBlock.DataContext = m_qtvd;
        }
    }
}
