/*
 * Shows a window where the user picks how many long or short units of one combined option position
 * to dissolve, then sends that request through the module's order service. The constructor fills
 * the view model, which comes from the XAML DataContext, with the position's texts, quantity
 * bounds and starting side. The key handlers allow only digits, block copy, cut and paste, and
 * clamp typed quantities into those bounds on key-up. The OK handler builds an OPTCOMB query from
 * the position and the active side's quantity. Closing is cancelled and turned into a hide, and
 * each time the window becomes visible it is placed relative to the parent's window. Exceptions in
 * every handler are logged through WriteLog and not rethrown.
 */
using System;
using System.ComponentModel;
using System.Timers;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.Serialization.Formatters.Binary;

using CombPositionModule.ViewModels;
using I4Framework;
using CommonServiceLocator;
using System.Runtime.CompilerServices;
using Prism.Regions;
using Prism.Events;
using System.Security.Cryptography;
using System.Windows.Input;
using CombPositionModule.Models;
using System.Windows.Markup;
using System.Windows.Threading;

using Xceed.Wpf.Toolkit;
using TCoreAPI;

namespace CombPositionModule.Views
{
    /// <summary>
    /// PositionDissolveSettingView.xaml 的互動邏輯
    /// </summary>
    public partial class PositionDissolveSettingView : Window
    {
        /// <summary>
        /// Assigned once in the constructor from the DataContext; the key-up and OK handlers read
        /// and write its quantity texts and bounds.
        /// </summary>
        public PositionDissolveSettingViewModel ViewModel;
        /// <summary>
        /// Used only to find the hosting window when this window is positioned on becoming visible.
        /// </summary>
        public CombPositionView parent;      // parent方法及參數
        /// <summary>
        /// Supplies the quantities shown at start and the symbol, combination and account fields
        /// sent on OK; OK does nothing while this is null.
        /// </summary>
        public PositionDataViewModel PositionData;
        /// <summary>
        /// Any exception in the constructor is logged and swallowed, so the window can still be
        /// built with only the fields set before the failure.
        /// </summary>
        public PositionDissolveSettingView(CombPositionView parent, PositionDataViewModel positionData)
        {
            try
            {
                this.InitializeComponent();
                this.parent = parent;
                PositionData = positionData;

                // The window reuses the application main window's icon.
                Icon = System.Windows.Application.Current.MainWindow.Icon;
                this.IsVisibleChanged += PositionDissolveSetting_IsVisibleChanged;
                this.Closing += PositionDissolveSetting_Closing;

                // The dark theme swaps in the BlackWindow style, whose template may supply the
                // close button and title bar that OnApplyTemplate hooks up.
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    this.Style = Func.GetResource("BlackWindow") as Style;
                }


                // The view model comes from the DataContext declared in XAML, so
                // InitializeComponent must run before this line.
                ViewModel = this.DataContext as PositionDissolveSettingViewModel;
                ViewModel.parent = this;
                // With null position data, the texts, bounds and selected side all keep the view
                // model's own values.
                if (positionData != null)
                {
                    ViewModel.StrategyText = positionData.ShowOptCombCodeString;    // 組合策略（車）
                    ViewModel.ProductText = positionData.ShowProductShowName;       // 組合商品（咖啡）
                    // 現有庫存數量
                    {
                        // 多頭庫存值
                        if (positionData.SumLongQty == 0)
                        {
                            ViewModel.SumLongQtyText = "0";
                            // The control's Value is set directly as well as through the bound
                            // Text. The Dispatcher.Invoke call assumes Application.Current is
                            // available.
                            Application.Current.Dispatcher.Invoke(() => this.intUpDown_qty_long.Value = (int?)0);
                            ViewModel.LongIntegerUpDownText = "0";
                            // With no long quantity, both bounds are 0, so key-up clamping pins
                            // the value to 0.
                            ViewModel.LongIntegerUpDownMaximum = 0;
                            ViewModel.LongIntegerUpDownMinimum = 0;
                        }
                        else
                        {
                            // For SumLongQty 5, the text becomes "5" with maximum 5 and minimum 1,
                            // so a typed 9 is clamped to 5 on key-up and a typed 0 is raised to 1.
                            ViewModel.SumLongQtyText = positionData.SumLongQty.ToString();
                            Application.Current.Dispatcher.Invoke(() => this.intUpDown_qty_long.Value = (int?)positionData.SumLongQty);
                            ViewModel.LongIntegerUpDownText = positionData.SumLongQty.ToString();
                            ViewModel.LongIntegerUpDownMaximum = positionData.SumLongQty;
                            // The lower bound is 1 while a position is held, so the key-up clamp
                            // never leaves 0 here.
                            ViewModel.LongIntegerUpDownMinimum = 1;
                        }

                        // 空頭庫存值
                        if (positionData.SumShortQty == 0)
                        {
                            ViewModel.SumShortQtyText = "0";
                            Application.Current.Dispatcher.Invoke(() => this.intUpDown_qty_short.Value = (int?)0);
                            ViewModel.ShortIntegerUpDownText = "0";
                            ViewModel.ShortIntegerUpDownMaximum = 0;
                            ViewModel.ShortIntegerUpDownMinimum = 0;
                        }
                        else
                        {
                            ViewModel.SumShortQtyText = positionData.SumShortQty.ToString();
                            Application.Current.Dispatcher.Invoke(() => this.intUpDown_qty_short.Value = (int?)positionData.SumShortQty);
                            ViewModel.ShortIntegerUpDownText = positionData.SumShortQty.ToString();
                            ViewModel.ShortIntegerUpDownMaximum = positionData.SumShortQty;
                            ViewModel.ShortIntegerUpDownMinimum = 1;
                        }
                    }

                    // 若多頭數量為0，設定多頭欄位不顯示
                    if (positionData.SumLongQty <= 0)
                    {
                        ViewModel.LongStackPanelEnable = false;
                    }

                    // 若空頭數量為0，設定空頭欄位不顯示
                    if (positionData.SumShortQty <= 0)
                    {
                        ViewModel.ShortStackPanelEnable = false;
                    }

                    // 一開始的預設狀態
                    if (positionData.SumLongQty > 0)
                    {
                        ViewModel.objectType_SettingLongShort = 1;
                    }
                    else if (positionData.SumShortQty > 0)
                    {
                        ViewModel.objectType_SettingLongShort = 2;
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }


        }

        /// <summary>
        /// WPF calls this when the window's template is applied, so the template parts can only be
        /// looked up here and not in the constructor.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                // These template parts exist only when a style supplies them, such as the dark
                // window style; without them no close or drag handlers are attached.
                var b = this.GetTemplateChild("PART_Close") as Button;
                if (b != null)
                {
                    // Clicking the template's close button goes through Close, and therefore
                    // through the Closing handler that hides the window.
                    b.Click += Button_Close_Click;
                }

                var c = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (c != null)
                {
                    c.MouseLeftButtonDown += Border_Move_MouseLeftButtonDown;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }
        /// <summary>
        /// 關閉鈕事件
        /// </summary>        
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Closing handler cancels this close, so the window is hidden and stays alive.
                this.Close();
            }
            catch (Exception f)
            {
                WriteLog($"{f}", true);
            }
        }

        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is pressed; that exception is
                // logged.
                this.DragMove();
            }
            catch (Exception f)
            {
                WriteLog($"{f}", true);
            }
        }

        /// <summary>
        /// Cancelling the close keeps this instance alive, so it can be shown again later with its
        /// current field values.
        /// </summary>
        void PositionDissolveSetting_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // 關閉時改為隱藏視窗
                this.Hide();
                e.Cancel = true;
            }
            catch (Exception f)
            {
                WriteLog($"{f}", true);
            }
        }

        /// <summary>
        /// Fires on both show and hide; only the change to Visible repositions the window.
        /// </summary>
        void PositionDissolveSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    // This assumes the parent view is hosted in a window; a null result throws and
                    // is logged.
                    var parentWindow = Window.GetWindow(this.parent);
                    if (parentWindow.WindowState == WindowState.Maximized)
                    {
                        // With a maximized parent, placement is handed to
                        // Util.ShowWindowInCurrentScreen instead of being computed from the
                        // parent's bounds.
                        Util.ShowWindowInCurrentScreen(this);
                    }
                    else
                    {
                        // 若呼叫的這個 Button 在最大化的視窗上面，還會需要扣掉一個螢幕左上角位置差異
                        this.Left = (parentWindow.Left) + (parentWindow.Width / 2) - (this.Width / 2);
                        this.Top = (parentWindow.Top) + (parentWindow.Height / 2) - (this.Height / 2);
                    }
                }
            }
            catch (Exception f)
            {
                WriteLog($"ColumnSetting_IsVisibleChanged:{f}", true);
            }

        }

        // 當修改多頭交易數量時，當鍵盤輸入非數字時，進行阻擋
        private void intUpDown_LongPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Only digit characters get through; typed minus signs and decimal points are
                // blocked.
                e.Handled = !IsTextAllowed_PosInt(e.Text);
            }
            catch (Exception f)
            {
                WriteLog($"{f}", true);
            }
        }

        // 當修改空頭交易數量時，當鍵盤輸入非數字時，進行阻擋
        private void intUpDown_ShortPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                e.Handled = !IsTextAllowed_PosInt(e.Text);
            }
            catch (Exception f)
            {
                WriteLog($"{f}", true);
            }
        }

        // 使用自訂Regex物件驗證是否為數字
        private bool IsTextAllowed_PosInt(string text)
        {
            try
            {
                // The pattern matches any run of non-digits, so an empty string counts as allowed.
                Regex regex = new Regex("[^0-9]+");
                return !regex.IsMatch(text);
            }
            catch (Exception f)
            {
                WriteLog($"{f}", true);
            }
            return false;
        }

        // 檢查IntegerUpDown的Maximum和Minmum，不允許超過指定範圍，沒輸入則恢復為最小值
        // 當IntegerUpDown內容修改時，產生的事件(之前KeyDown也寫在這，但會被強迫重置，改以KeyUp實作)
        private void intUpDown_LongKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                int intlongIntegerUpDownText = 0;
                // Text that is empty or cannot be parsed becomes 0, which the minimum clamp then
                // raises.
                int.TryParse(ViewModel.LongIntegerUpDownText, out intlongIntegerUpDownText);
                int inputValue = intlongIntegerUpDownText;

                int maximum = ViewModel.LongIntegerUpDownMaximum;
                int minimum = ViewModel.LongIntegerUpDownMinimum;
                int value = inputValue;

                // The maximum check runs first, so if the minimum exceeds the maximum, the minimum
                // wins.
                if (value > maximum)
                    value = maximum;
                if (value < minimum)
                    value = minimum;

                ViewModel.LongIntegerUpDownText = value.ToString();
            }
            catch (Exception f)
            {
                WriteLog($"{f}", true);
            }
        }

        /// <summary>
        /// Mirrors the long handler with the short text and bounds; with a zero short position both
        /// bounds are 0, so any typed value is reset to "0".
        /// </summary>
        private void intUpDown_ShortKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                int intshortIntegerUpDownText = 0;
                int.TryParse(ViewModel.ShortIntegerUpDownText, out intshortIntegerUpDownText);
                int inputValue = intshortIntegerUpDownText;

                int maximum = ViewModel.ShortIntegerUpDownMaximum;
                int minimum = ViewModel.ShortIntegerUpDownMinimum;
                int value = inputValue;

                if (value > maximum)
                    value = maximum;
                if (value < minimum)
                    value = minimum;

                ViewModel.ShortIntegerUpDownText = value.ToString();
            }
            catch (Exception f)
            {
                WriteLog($"{f}", true);
            }
        }


        // 確認自動跳出的IntegerUpDown的CommandBinding的Copy、Cut、Paste的Flag
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Copy, cut and paste are swallowed so pasted text cannot skip the digit-only
                // filter.
                if (e.Command == ApplicationCommands.Copy ||
                    e.Command == ApplicationCommands.Cut ||
                    e.Command == ApplicationCommands.Paste)
                {
                    e.Handled = true;
                }
            }
            catch (Exception f)
            {
                WriteLog($"{f}", true);
            }
        }

        /// <summary>
        /// The side comes from objectType_SettingLongShort: 1 reads the long text and 2 reads the
        /// short text. A non-positive or unparsable quantity returns before anything is sent, so
        /// the window stays open.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (PositionData == null)
                    return;

                int i_targetQty = 0;
                int i_side = 0;

                // 若有兩個數字，依現在他所停留的面板進行設定 
                // 本欄位是用來進行多、空頭庫存的拆分差額數量修改
                if (ViewModel.objectType_SettingLongShort == 1)
                {
                    int.TryParse(ViewModel.LongIntegerUpDownText, out i_targetQty);
                    if (i_targetQty <= 0)
                        return;

                    i_side = 1;
                }
                else if (ViewModel.objectType_SettingLongShort == 2)
                {
                    int.TryParse(ViewModel.ShortIntegerUpDownText, out i_targetQty);
                    if (i_targetQty <= 0)
                        return;

                    i_side = 2;
                }

                //客戶端拆分DissolveComb
                string strQueryKeys = "SYMBOL=" + PositionData.Symbol + "&SIDE=" + i_side + "&VOLUME=" + i_targetQty.ToString();
                // For symbol "S", side 1 and quantity 3, the query begins
                // "SYMBOL=S&SIDE=1&VOLUME=3&ACTIONTYPE=2&OPTCOMB_CODE=". The hedge flags are
                // appended after it, and the values are concatenated as they are.
                strQueryKeys += "&ACTIONTYPE=2&OPTCOMB_CODE=" + PositionData.OptCombCode + "&OPTCOMB_ID=" + PositionData.OptCombID;
                strQueryKeys += "&HedgeFlag=" + PositionData.HedgeFlag;
                strQueryKeys += "&HedgeFlag2=" + PositionData.HedgeFlag2;
                // The session key joins broker and account with a dash, for example "B1-A9".
                string strSessions = PositionData.BrokerID + "-" + PositionData.AccountID;
                int i_execOption = 1;   // 不提示選單
                // The request goes to the shared order service with the "OPTCOMB" query type and
                // the broker-account session string built above.
                CombPositionModule.m_objIOrderService.GeneralQuery(i_execOption, "OPTCOMB", strQueryKeys, 1, strSessions);
                WriteLog("拆分組合 TradeAPI.GeneralQuery OPTCOMB " + strQueryKeys + " " + strSessions);

                // This Close goes through the Closing handler, so the window is only hidden.
                this.Close();
            }
            catch (Exception f)
            {
                WriteLog($"{f}", true);
            }
        }
        /// <summary>
        /// 寫入本地記錄
        /// </summary>
        /// <param name="strMsg">記錄訊息</param>
        /// <param name="bIsException">是否為例外狀況</param>
        /// <param name="strCaller">呼叫函式名稱</param>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // The module-wide logger gets this class and calling member as a prefix, e.g.
            // "[PositionDissolveSettingView][Button_OK_Click]message".
            CombPositionModule.WriteLog($"[{this.GetType().Name}][{strCaller}]{strMsg}", bIsException);
        }
    }


}
