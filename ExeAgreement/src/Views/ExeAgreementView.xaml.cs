/*
 * Drives the exercise-declaration widget: it takes its view model from DataContext, hands itself
 * to it and subscribes the view model's service events, which Dispose later unsubscribes.
 * ClearData, SetVisible and ShowDialogWindow queue their work on the Dispatcher, so they can be
 * called from threads other than the UI thread. UI handlers keep the two grids, the product combo
 * box and the quantity controls in step, and they filter typed input. OK and Cancel clicks are
 * forwarded to the view model's DoExercise and CancelExercise. Handler exceptions are logged as
 * fatal through the module log with an "[ExeAgreementView]" prefix.
 */
using ExeAgreement.ViewModels;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Puzzle.Predefine.Domains;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;
using I4Framework;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using System.Windows.Threading;


/**************************************************
 * Function：行权申报
 **************************************************/


namespace ExeAgreement.Views
{
    /// <summary>
    /// ExeAgreementView.xaml 的交互逻辑
    /// </summary>
    public partial class ExeAgreementView : SimpleSymbolWidget
    {
        #region Attributes
        private ExeAgreementViewModel ViewModel;
        public IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        #endregion
        public ExeAgreementView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;

            this.gobalSetting = gobalSetting;
            // After InitializeComponent the DataContext must already be an ExeAgreementViewModel;
            // otherwise the cast gives null and the next line throws from the constructor.
            ViewModel = this.DataContext as ExeAgreementViewModel;
            // The parent link is in place before SetServiceEvents runs.
            ViewModel.parent = this;
            ViewModel.SetServiceEvents();
        }

        public override string GetSettingString()
        {
            // The widget saves no settings, and SetSettingString ignores whatever it is given.
            return "";
        }

        public override void SetSettingString(string setting)
        {

        }


        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {

        }

        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {

        }

        protected override void OnEventPlatformMessage(object obj)
        {
            // Event-platform messages are ignored.
            return;
        }

        public override void Dispose()
        {
            try
            {
                // A failure while unsubscribing is logged instead of thrown, so Dispose itself
                // does not raise.
                ViewModel.UnSetServiceEvents();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Dispose:{0}", ex), true);
            }
        }

        #region 界面事件

        public void ClearData()
        {
            // BeginInvoke returns at once, so the grids and product list are cleared later on the
            // UI thread, not before ClearData returns.
            this.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                ViewModel.listExeAgreementDataGrid.Clear();
                ViewModel.listExeAgreementDataGrid2.Clear();
                ViewModel.ListProduct.Clear();
            }), new object[0]);
        }
        /// <summary>
        /// iType 1 shows the quantity spin box when bVisible is true and textBox_all_qty when it is
        /// false. iType 2 shows or hides the default-strategy check box and the all-products panel
        /// together. Any other value changes nothing.
        /// </summary>
        public void SetVisible(int iType,bool bVisible)
        {
            this.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                try {
                    switch (iType)
                    {
                        case 1:
                            if (bVisible)
                            {
                                intUpDown_qty.Visibility = Visibility.Visible;
                                textBox_all_qty.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                intUpDown_qty.Visibility = Visibility.Collapsed;
                                textBox_all_qty.Visibility = Visibility.Visible;
                            }
                            break;
                        case 2:
                            if (!bVisible)
                            {
                                checkBox_defaultStrategy.Visibility = Visibility.Collapsed;
                                stackPanel_all_product.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                checkBox_defaultStrategy.Visibility = Visibility.Visible;
                                stackPanel_all_product.Visibility = Visibility.Visible;
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("SetVisible:{0}", ex), true);
                }
            }), new object[0]);
        }
        /// <summary>
        /// Type 1 (OE_StrategyNotExisted) and types 14 to 17 pick the notice text. The shown code has no text branch for other
        /// positive types, yet they still open a dialog with its default text, while zero or a
        /// negative type opens nothing. The selected account's broker and id are put in front of
        /// the text.
        /// </summary>
        public void ShowDialogWindow(int type) //打开小窗口
        {
            // ShowDialog blocks inside this queued callback until the user closes the dialog.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,new ThreadStart(delegate 
            {
                try
                {
                    DialogWindow diaw = new DialogWindow(false);
                    diaw.Owner = Window.GetWindow(this);
                    if (type > 0)
                    {
                        if (type == (int)Puzzle.Predefine.Constants.Warning.EnumWarningCode.OE_StrategyNotExisted)
                        {
                            diaw.txtBlock1.Text = I4Framework.Func.GetResource("ExeAgreement.DialogWindow.k06", "Strategy does not exist").ToString();
                            diaw.btn_ok.Content = I4Framework.Func.GetResource("ExeAgreement.DialogWindow.k01", "确认").ToString();
                            diaw.btn_no.Visibility = Visibility.Collapsed;
                        }
                        if (type == 14)
                        {
                            diaw.txtBlock1.Text = I4Framework.Func.GetResource("ExeAgreement.DialogWindow.k02", "Not Supported").ToString();  
                            diaw.btn_ok.Content = I4Framework.Func.GetResource("ExeAgreement.DialogWindow.k01", "确认").ToString();
                            diaw.btn_no.Visibility = Visibility.Collapsed;
                        }
                        if (type == 15)
                        {
                            diaw.txtBlock1.Text = I4Framework.Func.GetResource("ExeAgreement.DialogWindow.k03", "Query Timeout").ToString();
                            diaw.btn_ok.Content = I4Framework.Func.GetResource("ExeAgreement.DialogWindow.k01", "确认").ToString();
                            diaw.btn_no.Visibility = Visibility.Collapsed;
                        }
                        if (type == 16)
                        {
                            diaw.txtBlock1.Text = I4Framework.Func.GetResource("ExeAgreement.DialogWindow.k04", "No Data").ToString();
                            diaw.btn_ok.Content = I4Framework.Func.GetResource("ExeAgreement.DialogWindow.k01", "确认").ToString();
                            diaw.btn_no.Visibility = Visibility.Collapsed;
                        }
                        if (type == 17)
                        {
                            diaw.txtBlock1.Text = I4Framework.Func.GetResource("ExeAgreement.DialogWindow.k05", "暂不支援此功能").ToString();
                            diaw.btn_ok.Content = I4Framework.Func.GetResource("ExeAgreement.DialogWindow.k01", "确认").ToString();
                            diaw.btn_no.Visibility = Visibility.Collapsed;
                        }
                        // Produces text such as "Broker-1001 No Data". If no account is selected,
                        // this line throws, the error is logged and no dialog appears.
                        diaw.txtBlock1.Text = ViewModel.SelectTradingAccount.BrokerName + "-" + ViewModel.SelectTradingAccount.AccountId + " " + diaw.txtBlock1.Text;
                        diaw.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("ShowDialogWindow:{0}", ex), true);
                }
            }));
        }
        //选择交易账号
        private void Combobox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any account change shows the check box and the three market radio buttons again,
                // whichever account was picked.
                checkBox_defaultStrategy.Visibility = Visibility.Visible;
                radioButton_all.Visibility = Visibility.Visible;
                radioButton_sse.Visibility = Visibility.Visible;
                radioButton_szse.Visibility = Visibility.Visible;
               
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Combobox_account_SelectionChanged:{0}", ex), true);
            }
        }

        //选择数据持仓
        private void MyDataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Each grid handler clears the other grid's selection, so only one grid drives the
                // product box at a time. Clearing it re-raises the other handler, which stops at
                // its null check.
                if (myDataGrid.SelectedItem == null) return;
                myDataGrid2.SelectedItem = null;
                ExeAgreementDataViewModel selecteditem = myDataGrid.SelectedItem as ExeAgreementDataViewModel;
                
                foreach (ComboBoxItem it in combobox_product.Items)
                {
                    // Setting SelectedItem raises Combobox_product_SelectionChanged at once, which
                    // may set the quantity to a position's LongAvailable. The next line then
                    // overrides that with 1. If no Tag matches, the product and quantity stay
                    // unchanged.
                    if (selecteditem.Col0 == it.Tag.ToString())
                    {
                        combobox_product.SelectedItem = it;
                        intUpDown_qty.Value = 1;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("MyDataGrid1_SelectionChanged:{0}", ex), true);
            }
        }

        //选择数据查询统计
        private void myDataGrid2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (myDataGrid2.SelectedItem == null) return;
                myDataGrid.SelectedItem = null;
                PositionDataViewModel selecteditem = myDataGrid2.SelectedItem as PositionDataViewModel;
                foreach (ComboBoxItem it in combobox_product.Items)
                {
                    if (selecteditem.Symbol == it.Tag.ToString())
                    {
                        combobox_product.SelectedItem = it;
                        // The quantity becomes the position's available long quantity. Selecting
                        // the combo item just before triggers a lookup that finds the same
                        // position.
                        intUpDown_qty.Value = selecteditem.LongAvailable;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("myDataGrid2_SelectionChanged:{0}", ex), true);
            }
        }

        //选择合约查询数量
        private void Combobox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try 
            {
                if (combobox_product.SelectedItem == null)
                {
                    intUpDown_qty.Value = 0;
                }
                else
                {   
                    // The quantity changes only when a position's Symbol matches the selected
                    // item's Tag; otherwise the previous value stays.
                    foreach (PositionDataViewModel position in ViewModel.listExeAgreementDataGrid2)
                    {
                        string PrdInfo = ((ComboBoxItem)combobox_product.SelectedItem).Tag.ToString();
                        if (position.Symbol == PrdInfo)
                        {
                            intUpDown_qty.Value = position.LongAvailable;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Combobox_product_SelectionChanged:{0}", ex), true);
            }
        }

        //默认策略选择
        private void CheckBox_defaultStrategy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When checked, the product combo box is Hidden, which keeps its layout space, and
                // the all-products panel appears with "all" preselected. The quantity spin box
                // gives way to textBox_all_qty.
                if (checkBox_defaultStrategy.IsChecked == true)
                {
                    this.combobox_product.Visibility = Visibility.Hidden;
                    this.stackPanel_all_product.Visibility = Visibility.Visible;
                    this.radioButton_all.IsChecked = true;
                    this.intUpDown_qty.Visibility = Visibility.Collapsed;
                    this.textBox_all_qty.Visibility = Visibility.Visible;
                }
                else
                {
                    this.combobox_product.Visibility = Visibility.Visible;
                    this.stackPanel_all_product.Visibility = Visibility.Collapsed;
                    // When unchecked, the quantity control is chosen by need_qty, and
                    // textBox_all_qty is used when there is no view model.
                    if (ViewModel != null && ViewModel.need_qty)
                    {
                        this.intUpDown_qty.Visibility = Visibility.Visible;
                        this.textBox_all_qty.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.intUpDown_qty.Visibility = Visibility.Collapsed;
                        this.textBox_all_qty.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("CheckBox_defaultStrategy_Click:{0}", ex), true);
            }
        }

        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any keystroke text with a non-digit. Pasted text does not go through
            // PreviewTextInput, which is why intUpDown_PreviewExecuted blocks clipboard commands.
            e.Handled = !ExeAgreementModule.IsTextAllowed_PosInt(e.Text);
        }

        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy, cut and paste are marked handled so they never run on the quantity box.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
        private void Button_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the double-click handled stops it from reaching handlers on parent elements.
            e.Handled = true;
        }
        //策略输入值限制
        private void TextBox_strategyValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Digits and dots are the only characters that can be typed into the strategy value.
            e.Handled = !ExeAgreementModule.IsTextAllowed_PosNum(e.Text);
        }

        //策略类型选择
        private void Combobox_strategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (combobox_strategy.SelectedItem != null)
                {
                    // The percent label shows only when the chosen strategy item's text contains
                    // "%".
                    if ((combobox_strategy.SelectedItem as ComboBoxItem).Content.ToString().Contains("%"))
                    {
                        text_percent.Visibility = Visibility.Visible;
                    }
                    else
                        text_percent.Visibility = Visibility.Collapsed;
                }
                else
                    text_percent.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Combobox_strategy_SelectionChanged:{0}", ex), true);
            }
        }
        //确定申报
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.DoExercise();
        }

        //取消申报
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelExercise();
        }
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Yields lines such as "[ExeAgreementModule][12345][ExeAgreementView]Dispose:...".
            ExeAgreementModule.WriteLog("[ExeAgreementView]" + strMsg, bIsException);
        }
        #endregion

    }
}
