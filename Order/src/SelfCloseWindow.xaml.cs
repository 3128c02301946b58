/*
 * Builds and sends a self-close request for one position through a dialog. The constructor picks
 * one of two layouts by whether the symbol contains ".DCE.". One layout is a long/short radio pair
 * with a quantity box capped by the available amount. The other is a mode combo box, a
 * product/contract choice and a separate quantity box, whose visibility SetQtyVisibility keeps in
 * step with those choices. On OK, Btn_ok_Click turns the controls into closeFlag, qty and an
 * action type, joins them into a key=value string, sends it with
 * ToggleButtons.TradeAPI.GeneralQuery and sets DialogResult to true; the public fields keep the
 * values that were sent.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using TCoreAPI;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// SelfCloseWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SelfCloseWindow : Window
    {
        /// <summary>
        /// Set from the constructor argument and read by every handler; the constructor
        /// dereferences pd.Symbol, so a null position fails at construction.
        /// </summary>
        public PositionData positionData;
        /// <summary>
        /// Written only in Btn_ok_Click; on the DCE path it stays 0 unless a quantity was read, and
        /// then no VOLUME is sent.
        /// </summary>
        public int qty;
        public int closeFlag; //1:平多 2:平空 3:平空和平多 4:平买权和卖权
        /// <summary>
        /// Only 0 (the default) makes SelfCloseWindow_Loaded replace the title and set up the
        /// long/short controls.
        /// </summary>
        private int m_type;
        /// <summary>
        /// Fixed in the constructor; chooses both the layout and the branch Btn_ok_Click takes, and
        /// SetQtyVisibility does nothing while it is false.
        /// </summary>
        private bool bDCE = false;

        public SelfCloseWindow(PositionData pd, int type = 0)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            positionData = pd;
            m_type = type;

            btn_ok.Click += Btn_ok_Click;

            radioBtn_1.Click += RadioBtn_1_Click;
            radioBtn_2.Click += RadioBtn_2_Click;
            this.Loaded += SelfCloseWindow_Loaded;

            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // DCE layout: the general quantity grid and radios are hidden, and the DCE quantity
            // starts at, and is capped by, the larger side; with SumLongQty 5 and SumShortQty 3,
            // both the value and the maximum are 5.
            if (pd.Symbol.Contains(".DCE."))
            {
                bDCE = true;
                grid_qty.Visibility = Visibility.Collapsed;
                radioBtn_1.Visibility = Visibility.Collapsed;
                radioBtn_2.Visibility = Visibility.Collapsed;
                stackPanel_DCE.Visibility = Visibility.Visible;
                comboBox_DCE.Visibility = Visibility.Visible;
                text_DceQty.Text = Math.Max(pd.SumLongQty, pd.SumShortQty).ToString();

                intUpDown_DceQty.Value = Math.Max(pd.SumLongQty, pd.SumShortQty);
                intUpDown_DceQty.Maximum = Math.Max(pd.SumLongQty, pd.SumShortQty);
            }

            // Runs after bDCE is set, so the DCE quantity panel starts in a state that matches the
            // initial combo and radio selection.
            SetQtyVisibility();

            radioBtn_product.Content = Func.GetResource("SelfCloseWindow.ByProduct", "按品种").ToString();
            radioBtn_contract.Content = Func.GetResource("SelfCloseWindow.ByContract", "按合约").ToString();
            comboBoxItem_DCE1.Content = Func.GetResource("SelfCloseWindow.Mode.1", "行权后期货对冲").ToString();
            comboBoxItem_DCE2.Content = Func.GetResource("SelfCloseWindow.Mode.2", "期权对冲").ToString();
            comboBoxItem_DCE3.Content = Func.GetResource("SelfCloseWindow.Mode.3", "履约后期货对冲").ToString();
            comboBoxItem_DCE4.Content = Func.GetResource("SelfCloseWindow.Mode.4", "期货对冲").ToString();
            text_qty1.Text = Func.GetResource("ClosePositionWindow.k04", "数量").ToString();
        }

        /// <summary>
        /// Choosing the short side caps the quantity at ShortAvailable and resets it to 1, so a
        /// value picked for the long side cannot carry over.
        /// </summary>
        private void RadioBtn_2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                intUpDown_qty.Maximum = positionData.ShortAvailable;
                intUpDown_qty.Value = 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as the short handler, but capped at LongAvailable.
        /// </summary>
        private void RadioBtn_1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                intUpDown_qty.Maximum = positionData.LongAvailable;
                intUpDown_qty.Value = 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The product is appended to the title first, but for type 0 the whole title is then
        /// replaced by the resource, so the suffix only remains for other types.
        /// </summary>
        private void SelfCloseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Title = this.Title + " - " + positionData.Product;
                text_security.Text = positionData.ProductName;

                if (m_type == 0)
                {
                    Title = Func.GetResource("SelfCloseWindow.k01", "Self Close").ToString();

                    if (!bDCE)
                    {
                        stackPanel_button1.Visibility = Visibility.Visible;
                        intUpDown_qty.IsEnabled = true;
                        // A side with nothing available cannot be chosen.
                        radioBtn_1.IsEnabled = positionData.LongAvailable > 0;
                        radioBtn_2.IsEnabled = positionData.ShortAvailable > 0;

                        // Long is preferred when both sides are available. Setting IsChecked in
                        // code does not raise Click, so the click handlers' reset to 1 does not
                        // happen here; only the maximum is set.
                        if (positionData.LongAvailable > 0)
                        {
                            intUpDown_qty.Maximum = positionData.LongAvailable;
                            radioBtn_1.IsChecked = true;
                        }
                        else if (positionData.ShortAvailable > 0)
                        {
                            intUpDown_qty.Maximum = positionData.ShortAvailable;
                            radioBtn_2.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stays 0 when neither product nor contract is checked, and then no ACTIONTYPE is
                // sent.
                int ActionType = 0; //0:不傳 1:按品种 2:按合约
                String symbol = positionData.Symbol;

                // DCE combo index to flag: 0 gives 2, 1 gives 4, 2 gives 1, 3 gives 3. A quantity
                // is read only for indexes 0 and 1, and only while its panel is visible (contract
                // chosen); otherwise qty stays 0.
                if (bDCE)
                {
                    qty = 0;

                    if (comboBox_DCE.SelectedIndex == 0)
                    {
                        if(stackPanel_qty_DCE.Visibility == Visibility.Visible)
                            qty = intUpDown_DceQty.Value.Value;
                        closeFlag = 2; //1:平多 2:平空 3:平空和平多 4:平买权和卖权
                    }
                    else if(comboBox_DCE.SelectedIndex == 1)
                    {
                        if (stackPanel_qty_DCE.Visibility == Visibility.Visible)
                            qty = intUpDown_DceQty.Value.Value;
                        closeFlag = 4;
                    }
                    else if (comboBox_DCE.SelectedIndex == 2)
                    {
                        closeFlag = 1;
                    }
                    else if (comboBox_DCE.SelectedIndex == 3)
                    {
                        closeFlag = 3;
                    }   

                    if(radioBtn_product.IsChecked == true)
                    {
                        ActionType = 1;
                    }
                    else if (radioBtn_contract.IsChecked == true)
                    {
                        ActionType = 2;

                        // With contract chosen and flag 1 or 3, a symbol beginning "TC.O" is
                        // replaced by what Util.GetUnderlying returns for it; the position object
                        // itself is left unchanged.
                        if ((closeFlag == 1 || closeFlag == 3) && positionData.Symbol.StartsWith("TC.O"))
                        {
                            symbol = Util.GetUnderlying(positionData.Symbol);
                        }
                    }
                }
                else
                {
                    // Throws if the box is empty; the exception is logged, the request is not
                    // sent and the dialog stays open.
                    qty = intUpDown_qty.Value.Value;

                    // Radio 1 gives flag 1 and radio 2 gives flag 3; with neither checked,
                    // closeFlag keeps whatever value it already had.
                    if (radioBtn_1.IsChecked == true)
                    {
                        closeFlag = 1;
                    }
                    else if (radioBtn_2.IsChecked == true)
                    {
                        closeFlag = 3;
                    }
                }

                // For symbol S, flag 2, quantity 4 and contract mode the string becomes
                // "SYMBOL=S&SELFCLOSEFLAG=2&VOLUME=4&ACTIONTYPE=2"; values are appended without
                // escaping.
                var param = "SYMBOL=" + symbol; //商品代碼

                param += "&SELFCLOSEFLAG=" + closeFlag; //1:平多 2:平空 3:平空和平多 4:平买权和卖权

                if (qty > 0)
                {
                    param += "&VOLUME=" + qty; //數量
                }

                if (ActionType > 0)
                {
                    param += "&ACTIONTYPE=" + ActionType; //行爲類型
                }

                // The account is sent as BrokerID and Account joined by a hyphen.
                var accountNo = positionData.BrokerID + "-" + positionData.Account;
                int TradeMode = 1;//1，下單；2，修改；3，刪除

                // If this call throws, the INFO log and DialogResult below are skipped and the
                // dialog stays open.
                ToggleButtons.TradeAPI.GeneralQuery(TradeMode, "SELFCLOSE", param, 1, accountNo);
                Func.SystemLogger(LogStatus.INFO, this, "自對沖 TradeAPI.GeneralQuery SELFCLOSE " + param + " " + accountNo);
                // Setting DialogResult closes a window opened with ShowDialog; on a window shown
                // any other way WPF throws, which the catch logs.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape closes without sending anything, so ShowDialog returns false.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void intUpDown_qty_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Hooks the styled template's close button and title bar; each lookup is null-checked
        /// because the template may lack those parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button close = GetTemplateChild("PART_Close") as Button;
                if (close != null)
                {
                    close.Click += btn_close_Click;
                }

                Border titlebar = GetTemplateChild("PART_TITLEBAR") as Border;
                if (titlebar != null)
                {
                    titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
               Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the custom title bar move the window; DragMove requires the left button to be
            // pressed, which this event guarantees.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The quantity panel depends on the mode, so it is re-evaluated on every mode change.
        /// </summary>
        private void comboBox_DCE_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetQtyVisibility();
        }

        /// <summary>
        /// DCE only: modes 0 and 1 show the quantity only when contract is checked, modes 2 and 3
        /// always hide it, and any other index (such as -1 with nothing selected) leaves the panel
        /// as it was.
        /// </summary>
        private void SetQtyVisibility()
        {
            if (!bDCE)
                return;

            if (comboBox_DCE.SelectedIndex == 0)
            {
                if (radioBtn_contract.IsChecked == true)
                {
                    stackPanel_qty_DCE.Visibility = Visibility.Visible;
                }
                else
                {
                    stackPanel_qty_DCE.Visibility = Visibility.Collapsed;
                }
                return;
            }
            else if (comboBox_DCE.SelectedIndex == 1)
            {
                if (radioBtn_contract.IsChecked == true)
                {
                    stackPanel_qty_DCE.Visibility = Visibility.Visible;
                }
                else
                {
                    stackPanel_qty_DCE.Visibility = Visibility.Collapsed;
                }
                return;
            }
            else if (comboBox_DCE.SelectedIndex == 2)
            {
                stackPanel_qty_DCE.Visibility = Visibility.Collapsed;
            }
            else if (comboBox_DCE.SelectedIndex == 3)
            {
                stackPanel_qty_DCE.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The product/contract choice also drives the quantity panel, so both radios re-run the
        /// same check.
        /// </summary>
        private void radioBtn_product_Click(object sender, RoutedEventArgs e)
        {
            SetQtyVisibility();
        }

        private void radioBtn_contract_Click(object sender, RoutedEventArgs e)
        {
            SetQtyVisibility();
        }

        /// <summary>
        /// Blocks copy, cut and paste in the quantity boxes so text can only come in through the
        /// typed-input filter below.
        /// </summary>
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text is rejected whenever Common.IsTextAllowed_PosInt returns false for it.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }
    }
}
