/*
 * A window for computing option Greeks for one option symbol, usually opened through SetData,
 * which passes the symbol to SetGreeksData and so into the view model. The view model is taken
 * from the XAML DataContext and given a back reference to this window, so the view model can call
 * ShowErrorMsg when StartCalc rejects an input. The spinner handlers step the strike, underlying
 * price, days left, volatility and rate, and the TextChanged handlers push out-of-range values
 * back into the view model. Each open window sits in a static list from construction until Closed,
 * and SetServiceEvents in the constructor is paired with UnSetServiceEvents on close.
 */
using OptionChains.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Prism.Ioc;

namespace OptionChains.Views
{
    /// <summary>
    /// GreeksCalculatorWindowView.xaml 的互動邏輯
    /// </summary>
    public partial class GreeksCalculatorWindowView : Window
    {
        /// <summary>
        /// Shared by every instance and used only by SetData to log failures with the exception
        /// message and stack trace.
        /// </summary>
        private static ICommonLogs commonLogs = OptionChainsModule.CommonLogs;
        /// <summary>
        /// Set once in the constructor from DataContext; every handler below dereferences it
        /// without a null check.
        /// </summary>
        GreeksCalculatorWindowViewModel viewModel;
        /// <summary>
        /// Codes that ShowErrorMsg compares against the Int64 it is given; TradingPriceError and
        /// OtherError have no message of their own and fall through to the generic text.
        /// </summary>
        public enum ErrorCode
        {
            TradingPriceError = 1,
            TargetPriceError = 2,
            IVError = 3,
            RateError = 4,
            EndDateError = 5,
            OtherError = 6,
        }

        /// <summary>
        /// Every constructed window is added in the constructor and removed in its Closed handler,
        /// so the list holds the windows still open.
        /// </summary>
        public static List<GreeksCalculatorWindowView> list_greeks_calculator_win = new List<GreeksCalculatorWindowView>();
        public GreeksCalculatorWindowView()
        {
            InitializeComponent();
            // The rest of the constructor needs DataContext to be a
            // GreeksCalculatorWindowViewModel; with any other value the next line throws.
            viewModel = this.DataContext as GreeksCalculatorWindowViewModel;
            viewModel.view = this;
            // Owned by the main window, so it stays above it.
            this.Owner = Application.Current.MainWindow;
            this.Closed += GreeksCalculatorWindowView_Closed;

            //Dark
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            InitSetText();
            InitSetStyle();

            // Registration comes after the text and style setup, so only fully built windows enter
            // the shared list.
            list_greeks_calculator_win.Add(this);

            // Subscriptions start only at the end of construction; the Closed handler removes them
            // again, so a window that is never closed keeps them.
            viewModel.SetServiceEvents();
        }

        private void GreeksCalculatorWindowView_Closed(object sender, EventArgs e)
        {
            // The symbols are cleared before the subscriptions are dropped.
            viewModel.strSymbol = "";
            viewModel.strTargetSymbol = "";
            list_greeks_calculator_win.Remove(this);
            viewModel.UnSetServiceEvents();
        }

        #region InitMethod

        /// <summary>
        /// 初始化設置文字
        /// </summary>
        private void InitSetText()
        {
            // Each label uses a localized resource, and the second argument is the text used when
            // the key is not found.
            this.tbk_TitleStrikePrice.Text = Func.GetResource("GreeksCalculator.Title.k01", "行權價").ToString();
            this.tbk_TitleTargetPrice.Text = Func.GetResource("GreeksCalculator.Title.k02", "標的價格").ToString();
            this.tbk_TitleEndDate.Text = Func.GetResource("GreeksCalculator.Title.k03", "到期時間").ToString();
            this.tbk_TitleIV.Text = Func.GetResource("GreeksCalculator.Title.k04", "波動率").ToString();
            this.tbk_TitleRate.Text = Func.GetResource("GreeksCalculator.Title.k05", "利率").ToString();
            this.RadioBtnCall.Content = Func.GetResource("GreeksCalculator.Button.k01", "看漲期權").ToString();
            this.RadioBtnPut.Content = Func.GetResource("GreeksCalculator.Button.k02", "看跌期權").ToString();
            this.Btn_StartCalculate.Content = Func.GetResource("GreeksCalculator.Button.k05", "計算").ToString();
        }

        /// <summary>
        /// 初始化列表依色黑夜及淺色調整相對應樣式
        /// </summary>
        private void InitSetStyle()
        {
            // Only the non-Dark theme gets explicit black title text; under Dark the constructor
            // has already applied the BlackWindow style, and these labels keep whatever it gives
            // them.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() != "Dark")
            {
                // One Style instance is shared by all five title labels.
                Style style = new Style();
                Setter setter = new Setter(TextBlock.ForegroundProperty, Brushes.Black);
                style.Setters.Add(setter);
                this.tbk_TitleStrikePrice.Style = style;
                this.tbk_TitleTargetPrice.Style = style;
                this.tbk_TitleEndDate.Style = style;
                this.tbk_TitleIV.Style = style;
                this.tbk_TitleRate.Style = style;
            }
        }
        #endregion

        #region Event
        private void RadioBtnPut_Click(object sender, RoutedEventArgs e)
        {
            // Already a put symbol, so nothing is reloaded; the Call handler below does the same
            // for ".C.".
            if (viewModel.strSymbol.Contains(".P."))
            {
                return;
            }
            // Switches call to put by swapping the ".C." segment, e.g. "X.C.100" becomes
            // "X.P.100"; a symbol without ".C." comes back unchanged and is reloaded as it is.
            string strSymbol = viewModel.strSymbol.Replace(".C.", ".P.");
            SetGreeksData(strSymbol);
        }

        private void RadioBtnCall_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.strSymbol.Contains(".C."))
            {
                return;
            }
            string strSymbol = viewModel.strSymbol.Replace(".P.", ".C.");
            SetGreeksData(strSymbol);
        }

        /// <summary>
        /// Common path for SetData, the Call/Put buttons and the strike spinner: checks the
        /// matching radio button, puts the symbol name in the title and lets the view model load
        /// the data.
        /// </summary>
        private void SetGreeksData(string strSymbol)
        {
            if (String.IsNullOrEmpty(strSymbol))
            {
                return;
            }

            // The radio button is set from the symbol, so a strike change or a SetData call keeps
            // the Call/Put choice in step with the symbol shown.
            if (strSymbol.Contains(".C."))
            {
                RadioBtnCall.IsChecked = true;
            }
            else if (strSymbol.Contains(".P."))
            {
                RadioBtnPut.IsChecked = true;
            }

            string strSymbolName = TCoreAPI.Util.GetSymbolName(strSymbol);
            // The title is rebuilt each time, so it always names the last symbol loaded.
            Window.GetWindow(this).Title = Func.GetResource("GreeksCalculator.Title.k00", "期权计算器").ToString() + " - " + strSymbolName;
            viewModel.SetGreeksData(strSymbol);
        }

        private void Btn_StartCalculate_Click(object sender, RoutedEventArgs e)
        {
            viewModel.StartCalc();
        }

        /// <summary>
        /// 顯示錯誤訊息
        /// </summary>
        /// <param name="lCheckError"></param>
        public void ShowErrorMsg(Int64 lCheckError)
        {
            // The dialog gets a fixed 300 by 150 size, with its check box and no button hidden, so
            // only one button is left to close it.
            TCoreAPI.DialogWindow dialyg = new TCoreAPI.DialogWindow(false);
            dialyg.SizeToContent = SizeToContent.Manual;
            dialyg.Height = 150;
            dialyg.Width = 300;
            dialyg.checkBox.Visibility = Visibility.Collapsed;
            dialyg.Owner = Application.Current.MainWindow;
            dialyg.btn_no.Visibility = Visibility.Collapsed;
            if (lCheckError == (long)ErrorCode.TargetPriceError)
            {
                dialyg.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k01", "標的價格輸入錯誤").ToString();
            }

            else if (lCheckError == (long)ErrorCode.IVError)
            {
                dialyg.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k03", "波動率輸入錯誤").ToString();
            }

            else if (lCheckError == (long)ErrorCode.RateError)
            {
                dialyg.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k04", "利率輸入錯誤").ToString();
            }

            else if (lCheckError == (long)ErrorCode.EndDateError)
            {
                dialyg.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k05", "到期時間輸入錯誤").ToString();
            }

            else
            {
                dialyg.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k06", "輸入參數有務請重新確認").ToString();
            }

            // The raw inputs are logged before the dialog is shown, because ShowDialog blocks
            // until the user closes it.
            Func.SystemLogger(Define.LogStatus.log_error, this, new string[] { "param TargetPrice= " + viewModel.strTargetPrice + " IV= " + viewModel.strIV + " Rate= " + viewModel.strRate + " Enddate= " + viewModel.strLeftDate });
            dialyg.ShowDialog();
        }
        #endregion

        #region WindowMethod
        public override void OnApplyTemplate()
        {
            // Close and drag are wired to the template parts by name; a template without
            // PART_Close or PART_TITLEBAR just lacks that behavior.
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += btn_close_Click;
            }

            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void bdr_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btn_close_Click(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Public entry for loading a symbol; any exception from SetGreeksData or the view model is
        /// logged here and not thrown to the caller.
        /// </summary>
        public void SetData(string strSymbol)
        {
            try
            {
                SetGreeksData(strSymbol);
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 211, "SetData", @"C:\Projects\Widgets\OptionChains\Views\GreeksCalculatorWindowView.xaml.cs");
            }
        }
        #endregion

        #region EventMethod
        /// <summary>
        /// 執行價格時間變化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_StrikePrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                // An empty strike box means no symbol has been loaded, so there is nothing to step
                // from.
                if (tbk_StrikePrice.Text == "" || tbk_StrikePrice.Text == null)
                {
                    return;
                }
                int intStep = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    intStep = 1;
                }
                else
                {
                    intStep = -1;
                }
                // Moves one place in list_StrikePrice from the current strike. If the current
                // strike is not in the list, IndexOf gives -1: Increase then selects index 0, the
                // first strike, while Decrease gives -2 and returns.
                int intIndex=viewModel.list_StrikePrice.IndexOf(viewModel.strStrikePrice);
                // At either end of the list the spin does nothing, e.g. Increase on the last of 10
                // strikes gives index 10, which equals Count.
                if (intIndex + intStep >= viewModel.list_StrikePrice.Count||intIndex+intStep<0)
                {
                    return;
                }
                int intSetIndex=intIndex+intStep;
                string strChangeSymbol = "";
                // A strike with no entry in dic_StrikePrice2Symbol is skipped without reloading.
                if (viewModel.dic_StrikePrice2Symbol.ContainsKey(viewModel.list_StrikePrice[intSetIndex]))
                {
                    strChangeSymbol = viewModel.dic_StrikePrice2Symbol[viewModel.list_StrikePrice[intSetIndex]];
                }
                else
                {
                    return;
                }
                // The mapped symbol may be the other side of the pair, so its ".C."/".P." segment
                // is swapped to match strCP and the Call/Put choice survives the strike change.
                if (viewModel.strCP == "C")
                {
                    if(strChangeSymbol.Contains(".P."))
                    {
                        strChangeSymbol=strChangeSymbol.Replace(".P.", ".C.");
                    }
                    
                }
                else if(viewModel.strCP == "P")
                {
                    if (strChangeSymbol.Contains(".C."))
                    {
                        strChangeSymbol = strChangeSymbol.Replace(".C.", ".P.");
                    }
                    
                }
                SetGreeksData(strChangeSymbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.log_fatal, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 標的價格時間變化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_TargetPrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (tbk_TargetPrice.Text == "" || tbk_TargetPrice.Text == null)
                {
                    return;
                }
                int intStep = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    intStep = 1;
                }
                else
                {
                    intStep = -1;
                }

                ////先將顯示價格轉成交易價格
                Decimal decPrice = 0;

                // The display text becomes the integer trade price, is scaled down by the same
                // factor the result is scaled back up by below, and GetPriceByTick moves the
                // decimal price one tick in the spin direction.
                Int64 intTradePrice = TCoreAPI.Util.ConvertToTrade(viewModel.strTargetSymbol, tbk_TargetPrice.Text);
                Decimal.TryParse((intTradePrice / 10000000000.0).ToString(), out decPrice);
                //計算調整後價格
                intTradePrice = (Int64)(TCoreAPI.Util.GetPriceByTick(viewModel.strTargetSymbol, decPrice, intStep) * 10000000000);
                // The stepped price goes back through ConvertToDisplay so the box shows it in the
                // symbol's display format.
                tbk_TargetPrice.Text = TCoreAPI.Util.ConvertToDisplay(viewModel.strTargetSymbol, intTradePrice);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.log_fatal, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 最後交易日時間變化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_EndDate_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (tbk_EndDate.Text == "" || tbk_EndDate.Text == null)
                {
                    return;
                }
                int intStep = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    intStep = 1;
                }
                else
                {
                    intStep = -1;
                }
                // The step works on the view model's strLeftDate, not on the box text that was
                // checked above for empty.
                string strDays = viewModel.strLeftDate;
                int intDays = 0;
                // A value that fails to parse counts as 0, so Increase then gives 1.
                Int32.TryParse(strDays, out intDays);
                intDays = intDays + intStep;
                if (intDays < 0)
                {
                    intDays = 0;
                }
                DateTime dtEnd;
                DateTime.TryParse(viewModel.strEndDate, out dtEnd);
                TimeSpan ts = dtEnd - DateTime.Today;
                // Days left are held between 0 and the days from today to strEndDate, e.g. with
                // the end date 10 days away, 10 plus Increase gives 11 and is held at 10.
                if (intDays > ts.Days)
                {
                    intDays = ts.Days;
                }
                viewModel.strLeftDate = intDays.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.log_fatal, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 波動率變化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_IV_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (tbk_IV.Text == "" || tbk_IV.Text == null)
                {
                    return;
                }
                int intStep = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    intStep = 1;
                }
                else
                {
                    intStep = -1;
                }
                Decimal decResult = 0;
                // Unparsable text counts as 0; each spin moves by 0.01, e.g. "0.25" Increase gives
                // "0.26", and "0.005" Decrease gives -0.005, which is raised to 0.
                Decimal.TryParse(tbk_IV.Text, out decResult);
                decResult = decResult + intStep * 0.01m;
                if (decResult < 0)
                {
                    decResult = 0;
                }
                tbk_IV.Text = decResult.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.log_fatal, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 無風險利率變化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_Rate_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (tbk_Rate.Text == "" || tbk_Rate.Text == null)
                {
                    return;
                }
                int intStep = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    intStep = 1;
                }
                else
                {
                    intStep = -1;
                }
                Decimal decResult = 0;
                Decimal.TryParse(tbk_Rate.Text, out decResult);
                // Same pattern as volatility but in steps of 0.005, e.g. "0.02" Decrease gives
                // "0.015" and "0" Decrease stays "0".
                decResult = decResult + intStep * 0.005m;
                if (decResult < 0)
                {
                    decResult = 0;
                }
                tbk_Rate.Text = decResult.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.log_fatal, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 限制必須輸入正數
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbk_TargetPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox blocktest = sender as TextBox;
            if (!String.IsNullOrEmpty(blocktest.Text))
            {
                Decimal decPrice = 0;

                // The lower bound is the tick size; if strTargetPriceTickSize does not parse, no
                // check is made.
                if (Decimal.TryParse(viewModel.strTargetPriceTickSize, out decPrice))
                {
                    Decimal decValue = 0;
                    //" - " 不歸零
                    if (Decimal.TryParse(blocktest.Text, out decValue) && decValue < decPrice)
                    {
                        viewModel.strTargetPrice = decPrice.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// 最後交易日不能為負數
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbk_EndDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox blocktest = sender as TextBox;
            if (!String.IsNullOrEmpty(blocktest.Text))
            {
                Decimal decValue;
                // Only values that parse and are negative are replaced; partial input stays as
                // typed.
                if (Decimal.TryParse(blocktest.Text, out decValue) && decValue < 0)
                {
                    // The fix is written to the view model property, not to the TextBox.
                    viewModel.strLeftDate = "0";
                }
            }
        }
        /// <summary>
        /// 波動率值不能為負數
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbk_IV_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox blocktest = sender as TextBox;
            if (!String.IsNullOrEmpty(blocktest.Text))
            {
                Decimal decValue;
                if (Decimal.TryParse(blocktest.Text, out decValue) && decValue < 0)
                {
                    viewModel.strIV = "0";
                }
            }
        }
        /// <summary>
        /// 利率值不能為負數
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbk_Rate_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox blocktest = sender as TextBox;
            if (!String.IsNullOrEmpty(blocktest.Text))
            {
                Decimal decValue;
                if (Decimal.TryParse(blocktest.Text, out decValue) && decValue < 0)
                {
                    // A negative rate is replaced by "0.00" in the view model, while IV and days
                    // are reset to "0".
                    viewModel.strRate = "0.00";
                }
            }
        }
        #endregion
    }
}
