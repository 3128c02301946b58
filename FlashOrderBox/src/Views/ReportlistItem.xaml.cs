/*
 * A list row for one working order, built either from a single-leg ExecutionReport or from a
 * SpreadReport. It shows the quantity and an order-type abbreviation. Its button cancels the order
 * through FlashOrderBoxView.TradeAPI and removes the row from its ListBox.
 */
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// ReportListItem.xaml 的互動邏輯
    /// </summary>
    public partial class ReportListItem : UserControl
    {
        private ExecutionReport m_report;
        private SpreadReport m_spreadReport;

        public ReportListItem(ExecutionReport report)
        {
            this.InitializeComponent();
            m_report = report;

            // LeavesQty is the quantity still open on the order.
            text_qty.Text = report.LeavesQty.ToString();

            // += appends to any text the XAML already set. Limit becomes "LMT", StopMarket "STP",
            // StopLimit "STL", and any other type shows its enum name.
            if (report.OrderType == OrderType.Limit)
            {
                text_orderType.Text += "LMT";
            }
            else if(report.OrderType == OrderType.StopMarket)
            {
                text_orderType.Text += "STP";
            }
            else if (report.OrderType == OrderType.StopLimit)
            {
                text_orderType.Text += "STL";
            }
            else
            {
                text_orderType.Text += report.OrderType.ToString(); 
            }
        }

        public ReportListItem(SpreadReport report)
        {
            this.InitializeComponent();
            m_spreadReport = report;

            text_qty.Text = report.ExecCopies.ToString();

            // Spread rows are always labeled as limit orders.
            text_orderType.Text += "LMT";

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only one of the two report fields is set, depending on which constructor built the
            // row.
            if(m_report != null)
            {
                Views.FlashOrderBoxView.TradeAPI.CancelOrder(m_report.ReportID, "");

                // The row is removed right after the cancel request is sent, without waiting for a
                // report. This happens only when its logical parent is a ListBox that still holds
                // it.
                ListBox parent = this.Parent as ListBox;
                if (parent != null && parent.Items.Contains(this))
                {
                    parent.Items.Remove(this);
                }
            }
            else if (m_spreadReport != null)
            {
                Views.FlashOrderBoxView.TradeAPI.CancelSpreadOrder(m_spreadReport.ReportID);

                ListBox parent = this.Parent as ListBox;
                if (parent != null && parent.Items.Contains(this))
                {
                    parent.Items.Remove(this);
                }
            }
        }

    }
}
