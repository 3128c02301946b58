/*
 * A dialog window for sending a self-close order on one position. The constructor stores the
 * position and the mode (type), applies the dark window style when that theme is set and hides the
 * quantity row for one symbol prefix. Loaded fills in the title and product; in mode 0 it also
 * enables the long and short radio buttons and the quantity box according to the position's
 * available lots. The radio buttons re-cap the quantity box, and OK sends a SELFCLOSE query
 * through OrderService and closes the dialog. Closing drops the stored position.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using PositionModule.DataStruct;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using static PositionModule.PositionModule;

namespace PositionModule.Views
{
    /// <summary>
    /// SelfCloseWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SelfCloseWindow : Window
    {
        public PositionViewData m_position;

        /// <summary>
        /// 0:自訂平倉 1:成交商品 2:申報委託
        /// </summary>
        public int m_intType;

        public SelfCloseWindow(PositionViewData position, int type = 0)
        {
            try
            {
                InitializeComponent();

                // Owning the window by the main window keeps it in front of it; any exception in
                // this block, such as a null position reaching Symbol, is logged and the window is
                // still created.
                this.Owner = Application.Current.MainWindow;
                this.m_position = position;
                this.m_intType = type;
                this.Loaded += SelfCloseWindow_Loaded;
                this.Closing += SelfCloseWindow_Closing;

                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                    this.Style = Func.GetResource("BlackWindow") as System.Windows.Style;

                if (this.m_position.Symbol.StartsWith("TC.O.DCE"))//大連交易所品種不用輸入數量，用平多平空區分平多平空
                {
                    Grid_Qty.Visibility = Visibility.Hidden;
                    Line_Qty.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// 視窗關閉前
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelfCloseWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The stored position and mode are released as the window closes, so the window no
                // longer holds the position.
                this.m_position = null;
                this.m_intType = 0;
            }
            catch (Exception ex)
            {
                CommonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// 視窗讀取完成時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelfCloseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The product is appended to the title first; mode 0 then replaces the whole title
                // with the Self Close resource text.
                this.Title = $"{this.Title} - {this.m_position.Product}";
                this.TextBox_Security.Text = this.m_position.ProductShowName;

                // 0:自訂平倉 1:成交商品 2:申報委託
                if (this.m_intType == 0)
                {
                    this.Title = Func.GetResource("SelfCloseWindow.k01", "Self Close").ToString();
                    this.StackPanel_Button.Visibility = Visibility.Visible;
                    this.IntUpDown_Qty.IsEnabled = true;

                    // Each side can be chosen only when it has lots available; long is preferred,
                    // so with LongAvailable 3 and ShortAvailable 5 the long button is checked and
                    // the box is capped at 3. With neither side available nothing is checked.
                    this.RadioButton_1.IsEnabled = this.m_position.LongAvailable > 0;
                    this.RadioButton_2.IsEnabled = this.m_position.ShortAvailable > 0;

                    if (this.m_position.LongAvailable > 0)
                    {
                        this.IntUpDown_Qty.Maximum = this.m_position.LongAvailable;
                        this.RadioButton_1.IsChecked = true;
                    }
                    else if (this.m_position.ShortAvailable > 0)
                    {
                        this.IntUpDown_Qty.Maximum = this.m_position.ShortAvailable;
                        this.RadioButton_2.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        private void IntUpDown_Qty_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// 送出自訂平倉 委託
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Value is nullable, and .Value throws on null; the exception is logged and the
                // dialog stays open.
                int intQty = IntUpDown_Qty.Value.Value;
                // The flag stays 0 when neither side is selected; the long side sends 1 and the
                // short side sends 3.
                int intSelfCloseFlag = 0;
                if (RadioButton_1.IsChecked.GetValueOrDefault())
                {
                    intSelfCloseFlag = 1;
                }
                else if (RadioButton_2.IsChecked.GetValueOrDefault())
                {
                    intSelfCloseFlag = 3;
                }

                // For symbol S, 2 lots and the long side the value is
                // SYMBOL=S&VOLUME=2&SELFCLOSEFLAG=1, and the parameter joins broker and account
                // with a hyphen.
                var strValue = $"SYMBOL={m_position.Symbol}&VOLUME={intQty}&SELFCLOSEFLAG={intSelfCloseFlag}";
                var strParameter = $"{m_position.BrokerID}-{m_position.AccountID}";
                int intTradeTool = 1;
                OrderService.GeneralQuery(intTradeTool, "SELFCLOSE", strValue, 1, strParameter);
                Func.SystemLogger(Define.LogStatus.information, this, new string[] { $"TradeAPI.GeneralQuery SELFCLOSE {strValue} {strParameter}" });
                // Setting DialogResult closes a window shown with ShowDialog; if anything above
                // throws, the exception is logged and the window stays open.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                CommonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// 選擇多單按下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switching side re-caps the box at that side's available lots and resets the
                // quantity to 1.
                this.IntUpDown_Qty.Maximum = this.m_position.LongAvailable;
                this.IntUpDown_Qty.Value = 1;
            }
            catch (Exception ex)
            {
                CommonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// 選擇空單按下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as the long side, but capped at the short side's available lots.
                this.IntUpDown_Qty.Maximum = this.m_position.ShortAvailable;
                this.IntUpDown_Qty.Value = 1;
            }
            catch (Exception ex)
            {
                CommonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// 鍵盤按鍵
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window without sending an order.
            if (e.Key == Key.Escape)
                this.Close();
        }


        public override void OnApplyTemplate()
        {
            try
            {
                // Template parts named PART_Close and PART_TITLEBAR are hooked only when present
                // with the expected type: the button closes the window and pressing on the border
                // drags it.
                if (this.GetTemplateChild("PART_Close") is Button butten)
                {
                    butten.Click += new RoutedEventHandler(this.btn_close_Click);
                }

                if (this.GetTemplateChild("PART_TITLEBAR") is Border bdr)
                {
                    bdr.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
