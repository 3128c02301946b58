/*
 * Code-behind for the lock/unlock window. It takes its view model from the DataContext created in
 * XAML, hooks the view model's service events, and builds the account and product combo boxes from
 * the rows in listCoverQtyDatagrid. Selecting a grid row selects the matching account and rebuilds
 * the product list. Changing the account rebuilds the product list and selects its first entry.
 * Changing the product displays that row's available quantities. The lock and unlock buttons check
 * the quantity against the matching row before calling DoCoverLock with "1" or "0". Loading and
 * reload run the queries, Dispose unhooks the service events, and ShowDialogWindow shows message
 * dialogs on the UI thread.
 */
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

using LockReport.ViewModels;
using TCoreAPI;

namespace LockReport.Views
{
    /// <summary>
    /// View的構造函數
    /// </summary>
    public partial class LockReportView
    {
        #region 成員变量
        /// <summary>
        /// view model
        /// </summary>
        private LockReportViewModel ViewModel;
        #endregion

        #region 构造函数
        /// <summary>
        /// 構造函數
        /// </summary>
        /// <param name="eventPlatformFactory">事件平台管理工厂类</param>
        /// <param name="gobalSetting">系统设置信息类</param>
        public LockReportView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            // InitializeComponent must run first because it creates the DataContext. If the
            // DataContext is not a LockReportViewModel, the cast yields null and the next line
            // throws.
            InitializeComponent();
            ViewModel = this.DataContext as LockReportViewModel;
            // parent is assigned before SetServiceEvents, so the back reference is already in
            // place when the events are hooked.
            ViewModel.parent =this;
            ViewModel.SetServiceEvents();

            tabItem_position.Header = I4Framework.Func.GetResource("LockReport.k17.1", "备兑证券持仓").ToString();
            tabItem_report.Header = I4Framework.Func.GetResource("LockReport.k18.1", "锁定解锁委托").ToString();
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// 保存业务功能设置
        /// </summary>
        /// <returns>保存业务功能设置</returns>
        public override string GetSettingString()
        {
            // Nothing is persisted: an empty string is returned, and SetSettingString ignores
            // whatever it receives.
            return "";
        }

        /// <summary>
        /// 加载前次保存的设置值。(需自行处理切页时的保存及读取，已设计成工作区共用业务功能，需自行处理).
        /// </summary>
        /// <param name="setting">字符串</param>
        public override void SetSettingString(string setting)
        {

        }

        /// <summary>
        /// 处理切页放大缩小不销毁控件交易窗口业务功能，工作区只有一个业务功能的话无效.
        /// </summary>
        /// <param name="mdiWindow">Mdi窗口</param>
        /// <param name="parameter">工作窗ID</param>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        /// <summary>
        /// 打开时接收参数的方式 .
        /// </summary>
        /// <param name="openWidgetEventPlatformArgs"></param>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            // StartUpParam is read and discarded, so open parameters do not affect this view.
            _ = openWidgetEventPlatformArgs.StartUpParam;
        }

        /// <summary>
        /// Eventplatform消息訂閱處理函數 .
        /// </summary>
        /// <param name="obj">传入参数类型</param>
        protected override void OnEventPlatformMessage(Object obj)
        {
            // 外部有對EventPlatformFactory事件時的處理
        }

        /// <summary>
        /// 釋放訂閱資源 .
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // This reverses the SetServiceEvents call made in the constructor. A failure is
                // logged at Fatal level instead of being rethrown.
                ViewModel.UnSetServiceEvents();
            }
            catch (Exception e)
            {
                WriteLog(string.Format("Dispose:{0}", e.ToString()),true);
            }
        }
        #endregion

        #region 控件事件
        private void SimpleSymbolWidget_Loaded(object sender, RoutedEventArgs e)
        {
            // The same empty-argument query runs again from Btn_reload_Click.
            ViewModel.QueryCoverQty("");
        }

        /// <summary>
        /// ShowDialogWindow
        /// </summary>
        /// <param name="type">type</param>
        public void ShowDialogWindow(int type)
        {
            // BeginInvoke queues the work on this view's dispatcher, so callers on other threads
            // are allowed, and the method returns before the dialog appears.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                DialogWindow d = new DialogWindow(false);
                d.Owner = Window.GetWindow(this);
                // A type of 0 or less shows nothing. Types 14 to 17 each set a message and hide
                // the second button. Any other positive type shows the dialog without changing its
                // text.
                if (type > 0)
                {
                    if (type == 14)
                    {
                        d.txtBlock1.Text = I4Framework.Func.GetResource("LockReport.DialogWindow.k02", "Not Supported").ToString();
                        d.btn_ok.Content = I4Framework.Func.GetResource("LockReport.DialogWindow.k01", "").ToString();
                        d.btn_no.Visibility = Visibility.Collapsed;
                    }
                    else if (type == 15)
                    {
                        d.txtBlock1.Text = I4Framework.Func.GetResource("LockReport.DialogWindow.k03", "Query Timeout").ToString();
                        d.btn_ok.Content = I4Framework.Func.GetResource("LockReport.DialogWindow.k01", "").ToString();
                        d.btn_no.Visibility = Visibility.Collapsed;
                    }
                    else if (type == 16)
                    {
                        d.txtBlock1.Text = I4Framework.Func.GetResource("LockReport.DialogWindow.k04", "No Data").ToString();
                        d.btn_ok.Content = I4Framework.Func.GetResource("LockReport.DialogWindow.k01", "").ToString();
                        d.btn_no.Visibility = Visibility.Collapsed;
                    }
                    else if (type == 17)
                    {
                        d.txtBlock1.Text = I4Framework.Func.GetResource("LockReport.DialogWindow.k05", "暂不支援此功能").ToString();
                        d.btn_ok.Content = I4Framework.Func.GetResource("LockReport.DialogWindow.k01", "").ToString();
                        d.btn_no.Visibility = Visibility.Collapsed;
                    }

                    // When an account is selected, the message is prefixed with the broker and
                    // account. For example, BrokerName "B", AccountId "123" and "No Data" become
                    // "B-123 No Data".
                    if (ViewModel.SelectTradingAccount != null)
                    {
                        d.txtBlock1.Text = ViewModel.SelectTradingAccount.BrokerName + "-"
                            + ViewModel.SelectTradingAccount.AccountId + " " + d.txtBlock1.Text;
                    }
                    d.ShowDialog();
                }
            });
        }

        private void Combobox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The fields are cleared and the quantity reset to 1 before the null checks, so
                // values from an earlier selection never remain when a combo box is empty.
                text_enableStk.Text = "";
                text_enableCoverQty.Text = "";
                intUpDown_qty.Value = 1;
                if (combobox_account.SelectedItem == null)
                {
                    return;
                }
                if(combobox_product.SelectedItem == null)
                {
                    return;
                }
                ComboBoxItem cboxAcc = combobox_account.SelectedItem as ComboBoxItem;
                ComboBoxItem cboxPrd = combobox_product.SelectedItem as ComboBoxItem;
                // The account Tag is compared with BrokerAccount, and the product Tag holds the
                // Symbol set when the product list is built.
                string account = cboxAcc.Tag.ToString();
                string product = cboxPrd.Tag.ToString();


                // The first row matching both account and symbol is used. If no row matches, both
                // text boxes stay empty.
                foreach (CoverQtyDataViewModel vm in ViewModel.listCoverQtyDatagrid)
                {
                    if (vm.BrokerAccount == account && vm.Symbol == product)
                    {
                        text_enableStk.Text = vm.EnableStkString;
                        text_enableCoverQty.Text = vm.EnableCoverQtyString;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Combobox_product_SelectionChanged:{0}", ex.ToString()), true);
            }
        }

        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Setting Handled to true rejects typed text containing any non-digit, so minus
                // signs and decimal points never reach the control.
                e.Handled = !LockReportModule.IsTextAllowed_PosInt(e.Text);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("intUpDown_PreviewTextInput:{0}", ex.ToString()), true);
            }
        }

        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Copy, cut and paste are swallowed so pasted text cannot get past the digit-only
                // typing filter.
                if ((e.Command == ApplicationCommands.Copy) ||
                   (e.Command == ApplicationCommands.Cut) ||
                   (e.Command == ApplicationCommands.Paste))
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("intUpDown_PreviewExecuted:{0}", ex.ToString()), true);
            }
        }

        private void Btn_unlock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (combobox_account.SelectedItem == null)
                {
                    return;
                }
                if (combobox_product.SelectedItem == null)
                {
                    return;
                }
                ComboBoxItem cboxAcc = combobox_account.SelectedItem as ComboBoxItem;
                ComboBoxItem cboxPrd = combobox_product.SelectedItem as ComboBoxItem;
                string account = cboxAcc.Tag.ToString();
                string product = cboxPrd.Tag.ToString();
                // An empty control gives a null Value, which becomes 0 and fails the check below.
                int qty = intUpDown_qty.Value ?? 0;

                if (qty < 1)
                {
                    DialogWindow dw0 = new DialogWindow(false);
                    dw0.Owner = Window.GetWindow(this);
                    dw0.txtBlock1.Text = I4Framework.Func.GetResource("LockReport.k22", "Volume must bigger then zero").ToString();
                    dw0.checkBox.Visibility = Visibility.Collapsed;
                    dw0.btn_no.Visibility = Visibility.Collapsed;
                    dw0.ShowDialog();
                    return;
                }

                foreach (CoverQtyDataViewModel vm in ViewModel.listCoverQtyDatagrid)
                {
                    if (vm.BrokerAccount == account && vm.Symbol == product)
                    {
                        // A display string of "-" skips the limit check. Otherwise a larger
                        // quantity is refused: with EnableCoverQty 300, a quantity of 500 shows
                        // this dialog and sends nothing, while 300 passes. If no row matches at
                        // all, the request is sent without any limit check.
                        if (vm.EnableCoverQtyString !="-" && qty > vm.EnableCoverQty)
                        {
                            DialogWindow dw = new DialogWindow(false);
                            dw.Owner = Window.GetWindow(this);
                            dw.txtBlock1.Text = I4Framework.Func.GetResource("LockReport.k20", "Over max unlock volume").ToString();
                            dw.checkBox.Visibility = Visibility.Collapsed;
                            dw.btn_no.Visibility = Visibility.Collapsed;
                            dw.ShowDialog();
                            return;
                        }
                    }
                }

                // This button passes "0" as the first argument, and Btn_lock_Click passes "1". The
                // other arguments are built the same way in both.
                ViewModel.DoCoverLock("0",account,product, qty);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Btn_unlock_Click:{0}", ex.ToString()), true);
            }
        }

        private void Btn_lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (combobox_account.SelectedItem == null)
                {
                    return;
                }
                if (combobox_product.SelectedItem == null)
                {
                    return;
                }
                ComboBoxItem cboxAcc = combobox_account.SelectedItem as ComboBoxItem;
                ComboBoxItem cboxPrd = combobox_product.SelectedItem as ComboBoxItem;
                string account = cboxAcc.Tag.ToString();
                string product = cboxPrd.Tag.ToString();
                int qty = intUpDown_qty.Value ?? 0;

                if (qty < 1)
                {
                    DialogWindow dw1 = new DialogWindow(false);
                    dw1.Owner = Window.GetWindow(this);
                    dw1.txtBlock1.Text = I4Framework.Func.GetResource("LockReport.k22", "Volume must bigger then zero").ToString();
                    dw1.checkBox.Visibility = Visibility.Collapsed;
                    dw1.btn_no.Visibility = Visibility.Collapsed;
                    dw1.ShowDialog();
                    return;
                }

                foreach (CoverQtyDataViewModel vm in ViewModel.listCoverQtyDatagrid)
                {
                    if (vm.BrokerAccount == account && vm.Symbol == product)
                    {
                        // Locking is checked against EnableStk, whereas unlocking is checked
                        // against EnableCoverQty.
                        if (vm.EnableStkString != "-" && qty > vm.EnableStk)
                        {
                            DialogWindow dw = new DialogWindow(false);
                            dw.Owner = Window.GetWindow(this);
                            dw.txtBlock1.Text = I4Framework.Func.GetResource("LockReport.k21", "Over Max Lock Volume").ToString();
                            dw.checkBox.Visibility = Visibility.Collapsed;
                            dw.btn_no.Visibility = Visibility.Collapsed;
                            dw.ShowDialog();
                            return;
                        }
                    }
                }
               
                ViewModel.DoCoverLock("1",account, product, qty);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Btn_lock_Click:{0}", ex.ToString()), true);
            }
        }

        private void MyDataGrid2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The handler is detached so that setting the account below does not run
                // Combobox_account_SelectionChanged. That handler would rebuild the products and
                // select index 0, replacing the product chosen from the grid row. It is attached
                // again after the loop.
                combobox_account.SelectionChanged -= Combobox_account_SelectionChanged;
                CoverQtyDataViewModel data = myDataGrid2.SelectedItem as CoverQtyDataViewModel;
                if (data != null)
                {
                    foreach (ComboBoxItem aItem in ViewModel.ListAccount)
                    {
                        string acc = aItem.Tag.ToString();
                        if (acc == data.BrokerAccount)
                        {
                            combobox_account.SelectedItem = aItem;
                            // The product list is rebuilt for the row's account, and only the
                            // entry whose Symbol equals the row's Symbol is selected.
                            ViewModel.ListProduct.Clear();
                            foreach (CoverQtyDataViewModel vm in ViewModel.listCoverQtyDatagrid)
                            {
                                if (vm.BrokerAccount == acc)
                                {
                                    ComboBoxItem pItem = new ComboBoxItem();
                                    pItem.Content = vm.Product;
                                    pItem.Tag = vm.Symbol;
                                    ViewModel.ListProduct.Add(pItem);
                                    if (data.Symbol == vm.Symbol)
                                    {
                                        combobox_product.SelectedItem = pItem;
                                    }
                                }
                            }
                            // Account tags are expected to be unique, so the search stops at the
                            // first match.
                            break;
                        }
                    }
                }
                combobox_account.SelectionChanged += Combobox_account_SelectionChanged;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("MyDataGrid2_SelectionChanged:{0}", ex.ToString()), true);
            }
        }

        private void Combobox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The list is cleared before the null check, so it is left empty when no account
                // is selected.
                ViewModel.ListProduct.Clear();
                if (combobox_account.SelectedItem == null)
                {
                    return;
                }
                ComboBoxItem cboxAcc = combobox_account.SelectedItem as ComboBoxItem;
                if (cboxAcc != null)
                {
                    string account = cboxAcc.Tag.ToString();
                    foreach (CoverQtyDataViewModel vm in ViewModel.listCoverQtyDatagrid)
                    {
                        if (vm.BrokerAccount == account)
                        {
                            ComboBoxItem cboxPrd = new ComboBoxItem();
                            cboxPrd.Content = vm.Product;
                            cboxPrd.Tag = vm.Symbol;
                            ViewModel.ListProduct.Add(cboxPrd);
                        }
                    }
                }
                // Index 0 is set only when at least one product was added, so it never points into
                // an empty list.
                if (ViewModel.ListProduct.Count > 0)
                {
                    ViewModel.SelectProductIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // This handler logs through the framework logger directly, with message and stack
                // trace, instead of through WriteLog.
                Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void Btn_reload_Click(object sender, RoutedEventArgs e)
        {
            // A reload reruns the cover-quantity query and then the lock query.
            ViewModel.QueryCoverQty("");
            ViewModel.ReQueryLock();
        }
        #endregion

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // The view's class tag comes after the module prefix, giving
            // "[LockReportModule][<hash>][LockReportView]msg".
            LockReportModule.WriteLog("[" + nameof(LockReportView) + "]" + strMsg, bIsException);
        }
    }
}
