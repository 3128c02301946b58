/*
 * A list row for one spread report that shows its order quantity. Its button cancels the report
 * through the parent view's trade API and removes the row.
 */
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SpreadTrade.Views
{
    /// <summary>
    /// ReportListItem.xaml 的互動邏輯
    /// </summary>
    public partial class ReportListItem : UserControl
    {
        private SpreadReport m_report;
        public ReportListItem(SpreadReport report)
        {
            InitializeComponent();
            m_report = report;
            text_qty.Text = report.OrderQty.ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            SpreadTradeView.TradeAPI.CancelSpreadOrder(m_report.ReportID);

            // If the row is not hosted in a ListBox, the cancel is still sent but the row stays in
            // place.
            ListBox parentlistbox = this.Parent as ListBox;
            if (parentlistbox != null && parentlistbox.Items.Contains(this))
            {
                parentlistbox.Items.Remove(this);
            }
        }
    }
}
