/*
 * Lets the user change the price or remaining quantity of a working order described by a
 * ReportData. The constructor copies the report into an EditOrderData bound as DataContext and
 * reads the instrument tick size, which the price spinner uses to step the price through
 * trade-unit conversions. On Edit, the edited values are compared with the report to pick a
 * ReplaceExecType, and ChangeOrderPriceVolume sends a replace request. The trade API it uses is
 * static, so every instance of the window shares it; it is fetched on a background thread at
 * Loaded, or on demand if still missing.
 */
using I4Framework;
using static I4Framework.Define;
using Order;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace OptionTrader
{
    /// <summary>
    /// EditOrderWindow.xaml 的互動邏輯
    /// </summary>
    public partial class EditOrderWindow : Window
    {
        private static TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;
        private EditOrderData editData = new EditOrderData();
        private ReportData report;
        private decimal m_priceInterval;

        public EditOrderWindow(ReportData rd)
        {
            InitializeComponent();
            this.DataContext = editData;
            Icon = Prop.MainWindow.Icon;
            this.report = rd;
            if (this.report != null)
            {
                editData.StrikePrice = report.StrikePrice;
                editData.Contract = report.Product;
                editData.OrderType = report.OrderType;
                editData.TimeInForce = report.TimeInForce;
                editData.Price = report.OrderPrice;
                editData.Qty = report.LeavesQty;
                // Caps the quantity box at the current leaves quantity, so the edited quantity can
                // only be lowered or kept.
                this.decimalUpDown_qty.Maximum = editData.Qty;

                // OrderType 1 orders get no editable price: the spinner and price box are
                // disabled, and btn_edit_Click checks only the quantity for this type.
                if (editData.OrderType == 1)
                {
                    this.buttonSpinner_price.IsEnabled = false;
                    this.text_price.IsEnabled = false;
                }

                // 因為這邊是修改單，不會穿帶user tick size訊息
                // 所以取出商品tick size
                string szTickSize = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).TickSize;
                // decimal.Parse throws on a tick size it cannot read, which ends the constructor
                // with an exception.
                m_priceInterval = decimal.Parse(szTickSize);
            }

            this.btn_edit.Click += btn_edit_Click;
            this.btn_cancel.Click += btn_cancel_Click;

            // 改價格
            this.buttonSpinner_price.Spin += buttonSpinner_price_Spin;

            Loaded += EditOrderWindow_Loaded;
        }

        private void buttonSpinner_price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int dir = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase) //up
                {
                    dir = 1;
                }
                else
                {
                    dir = -1;
                }
                // A zero tick leaves the price unchanged; a negative tick is also ignored because
                // only the positive branch below acts.
                if (m_priceInterval == 0)
                {
                    return;
                }
                if (m_priceInterval > 0)
                {
                    try
                    {
                        long nPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.Price);
                        // The decimal tick is scaled by 10^10 to an integer step and added to or
                        // subtracted from the converted price, e.g. a tick of 0.5 gives a step of
                        // 5000000000; the sum is converted back to a display string for the bound
                        // Price.
                        long lInterval = (long)(m_priceInterval * 10000000000);
                        nPrice = nPrice + dir * lInterval;
                        string szPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, nPrice);
                        editData.Price = szPrice;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void EditOrderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (TradeAPI == null)
            {
                // The API is fetched on a separate thread so loading does not wait for it; if the
                // fetch fails the field stays null and ChangeOrderPriceVolume tries again.
                Thread thread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        TradeAPI = TCoreAPI.Trade.GetTradeAPI();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                thread.Start();
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            int ReplaceExecType = -1;

            // edit
            // new Qty
            int newQty = report.LeavesQty - editData.Qty;

            long nPrice = 0;
            switch (report.OrderType)
            {
                case 1:
                    if (report.LeavesQty != editData.Qty)
                    {
                        ReplaceExecType = 1;
                    }
                    break;
                case 2:
                    // For OrderType 2 the edited price is converted once, then the values are
                    // compared as entered: price and quantity both changed gives type 2, only
                    // quantity gives 1, only price gives 0, and no change leaves -1.
                    nPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.Price);
                    if (report.OrderPrice != editData.Price && report.LeavesQty != editData.Qty)
                    {
                        ReplaceExecType = 2;
                    }
                    else
                    {
                        if (report.LeavesQty != editData.Qty)
                        {
                            ReplaceExecType = 1;
                        }
                        else if (report.OrderPrice != editData.Price)
                        {
                            ReplaceExecType = 0;
                        }
                    }
                    break;
                default:
                    break;
            }

            // Any other order type, or an edit with no change, keeps -1, so the window closes
            // without sending a request.
            if (ReplaceExecType >= 0)
            {
                ChangeOrderPriceVolume(ReplaceExecType, report.ReportID, newQty, nPrice);
            }
            this.Close();
        }

        private void ChangeOrderPriceVolume(int ReplaceExecType, string report_id, int qty, long price)
        {
            TCTradeWrapperAPILib.NOPReplaceOrder ReplaceOrder = new TCTradeWrapperAPILib.NOPReplaceOrder();
            ReplaceOrder.ReplaceExecType = ReplaceExecType;
            ReplaceOrder.ReportID = report_id;
            // Type 1 fills only OrderQty, type 0 only Price, and type 2 both; fields left unset
            // keep the values of the new object and are still written to the log below.
            if ((ReplaceExecType == 1) || (ReplaceExecType == 2))
            {
                ReplaceOrder.OrderQty = qty;
            }
            if ((ReplaceExecType == 0) || (ReplaceExecType == 2))
            {
                ReplaceOrder.Price = price;
            }

            if (TradeAPI == null)
            {
                try
                {
                    TradeAPI = TCoreAPI.Trade.GetTradeAPI();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            // A missing API yields rc 0, which, like any result other than 1, shows the failure
            // dialog.
            int rc = (TradeAPI != null) ? TradeAPI.ReplaceOrder(ReplaceOrder) : 0;
            Func.SystemLogger(LogStatus.Info, this, "[ChangeOrderPriceVolume] ReportID=" + ReplaceOrder.ReportID +
                 " ReplaceExecType=" + ReplaceOrder.ReplaceExecType + " OrderQty=" + ReplaceOrder.OrderQty +
                 " Price=" + ReplaceOrder.Price);

            if (rc != 1)
            {
                TCoreAPI.DialogWindow wffmsg = new TCoreAPI.DialogWindow() { Owner = Application.Current.MainWindow, btn_no = { Visibility = Visibility.Hidden }, txtBlock1 = { Text = Func.GetResource("OptionTrader.k1403", "Change Price/Quantity Fail").ToString() } };
                wffmsg.ShowDialog();
            }
        }

        /// <summary>
        /// Hooks the templated close button and title bar by part name; any part the template lacks
        /// is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += btn_close_Click;
            }

            var btn_title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (btn_title != null)
            {
                btn_title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the custom title bar move the window while the left button is held
            // down.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
