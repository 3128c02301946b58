/*
 * Dialog that splits a position's option combination. The constructor binds the PositionData,
 * copies its long and short totals into two integer up-down fields, disables the side with no
 * quantity, and preselects long, else short. Template hooks wire the custom title bar for dragging
 * and the close button. On OK, the checked side's quantity and the position's combination fields
 * become a key=value query sent through TradeAPI.GeneralQuery as an OPTCOMB request for the
 * broker-account pair, and then the window closes. Input handlers restrict the quantity fields to
 * typed positive integers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace Order
{
    /// <summary>
    /// PositionDissolveSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PositionDissolveSettingWindow : Window
    {
        private PositionData positionData;

        public PositionDissolveSettingWindow(PositionData pdata)
        {
            InitializeComponent();

            Common.SetRenderModeSoftwareOnly(this);

            positionData = pdata;
            DataContext = positionData;

            // The dark theme swaps in the BlackWindow style and shows the line element; other
            // themes keep the XAML defaults.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
                line.Visibility = Visibility.Visible;
            }

            this.Icon = Application.Current.MainWindow.Icon;    //取得MainWindow的icon

            if (positionData != null)
            {
                intUpDown_qty_long.Value = positionData.SumLongQty;
                intUpDown_qty_short.Value = positionData.SumShortQty;

                // A side whose total is zero or less has its panel disabled; for example,
                // SumLongQty 0 and SumShortQty 3 leave only the short panel enabled and checked.
                if (positionData.SumLongQty <= 0)
                {
                    stackPanel_long.IsEnabled = false;
                }
                if (positionData.SumShortQty <= 0)
                {
                    stackPanel_short.IsEnabled = false;
                }

                // Long takes precedence when both sides hold quantity.
                if (positionData.SumLongQty > 0)
                {
                    radio_long.IsChecked = true;
                }
                else
                {
                    if (positionData.SumShortQty > 0)
                    {
                        radio_short.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Template parts are looked up by name because the window style supplies its own title bar
        /// and close button; a part that is absent is simply not wired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Border titleBar = GetTemplateChild("PART_TITLEBAR") as Border;
                if (titleBar != null)
                    titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                
                Button btn = GetTemplateChild("PART_Close") as Button;
                if (btn != null)
                    btn.Click += new RoutedEventHandler(btn_close_Click);
            }
            catch (Exception ex) 
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        //拖動視窗
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held, which is why it hangs off
            // MouseLeftButtonDown.
            this.DragMove();
        }

        //按下關閉
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops typed text that fails the positive-integer check
            // before the control receives it.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Clipboard commands are swallowed so that pasted text cannot get past the typed-text
            // filter.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        //拆分
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.positionData == null) return;

                // A quantity of zero or less on the checked side ends the click with the window
                // still open.
                if (radio_long.IsChecked == true)
                {
                    if (intUpDown_qty_long.Value <= 0) return;
                }
                else if (radio_short.IsChecked == true)
                {
                    if (intUpDown_qty_short.Value <= 0) return;
                }

                int vol = 0, side = 0;
                if (radio_long.IsChecked == true)
                {
                    // A cleared field has a null Value, so this unwrap throws and the catch below
                    // logs it, leaving the window open.
                    vol = intUpDown_qty_long.Value.Value;
                    side = Define.SIDE.Buy;
                }
                else if (radio_short.IsChecked == true)
                {
                    vol = intUpDown_qty_short.Value.Value;
                    side = Define.SIDE.Sell;
                }

                // Fields are appended unescaped in this fixed order, joined by ampersands, with
                // the side and action type as integer codes.
                string request = "SYMBOL=" + this.positionData.Symbol;
                request = request + "&SIDE=" + side;
                request = request + "&VOLUME=" + vol;
                request = request + "&ACTIONTYPE=" + (int)Define.OptCombActionType.Split;
                request = request + "&OPTCOMB_CODE=" + positionData.OptCombCode;
                request = request + "&OPTCOMB_ID=" + positionData.OptCombID;
                request = request + "&HedgeFlag=" + positionData.HedgeFlag;
                request = request + "&HedgeFlag2=" + positionData.HedgeFlag2;
                // The account key is BrokerID and Account joined by a hyphen; broker F001 and
                // account 123 give F001-123.
                string acc = positionData.BrokerID + "-" + positionData.Account;
                ToggleButtons.TradeAPI.GeneralQuery((int)Define.TPlatform.Order_all, "OPTCOMB", request, (int)Define.TAssetType.Options, acc);
                Func.SystemLogger(Define.LogStatus.Info, this, "拆分組合 TradeAPI.GeneralQuery OPTCOMB " + request + " " + acc);

                // The window closes only after the send and the log entry succeed.
                this.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            // Each key release rechecks the field through the shared Common validator.
            Common.CheckInputValueVaild(sender);
        }
        
    }
}
