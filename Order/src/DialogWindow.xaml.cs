/*
 * Builds a small modal WPF confirmation or notice window whose wording, button captions and button
 * layout are chosen by an integer type code passed to the constructor. The constructor loads the
 * XAML, picks where the window starts relative to the application's main window, and fills
 * text1–text3 and the two buttons from localized resources in one long equality chain on the code.
 * After construction, the Loaded handler shrinks the button grid so that a lone remaining button
 * takes the free space. The OK and Cancel handlers only set DialogResult, so the caller reads the
 * user's choice from the return value of ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using I4Framework;

namespace Order
{
    /// <summary>
    /// DialogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow : System.Windows.Window
    {
        /// <summary>
        /// Type code copied from the constructor argument; it selects which branch of the
        /// constructor's chain runs. A code that matches no branch, such as 0 or 27, leaves every
        /// text and button exactly as the XAML defines them.
        /// </summary>
        private int m_type = 0;
        public string ExeFileName = "";
        public string appId = "";
        public string appName = "";
        public string appCate = "";
        public string statusCode = "";
        public string timeStamp = "";
        public string force_update = "0";

        /// <summary>
        /// Example: new DialogWindow(3) shows one line of text with only an OK button, while new
        /// DialogWindow(1) shows one line with red-styled OK and a Cancel button. Passing
        /// showButton false hides both buttons whatever the type.
        /// </summary>
        public DialogWindow(int type, bool showButton = true, string appName = "", string param1 = "")
        {
            // Must run before any other step, because every later line reaches btn_ok, btn_cancel,
            // text1–text3, alert or grid_buttons, and those elements exist only after the XAML is
            // loaded.
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            m_type = type;
            // The type code is written to the debug log so that a log shows which dialog variant
            // was opened.
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[DialogWindow] new dialog window m_type=" + m_type);
            // Loaded fires after the constructor has finished, so the layout fix in
            // DialogWindow_Loaded sees the button visibility already chosen by the type branches
            // below.
            this.Loaded += DialogWindow_Loaded;
            this.btn_ok.Click += btn_ok_Click;
            this.btn_cancel.Click += btn_cancel_Click;
            // Collapsing the whole grid rather than the buttons means the later branches, which
            // only touch the buttons themselves, cannot bring them back. With the grid collapsed,
            // nothing in this class sets DialogResult.
            if (!showButton)
            {
                this.grid_buttons.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Requires Application.Current.MainWindow to be set; a null main window would throw
            // here. A minimized main window gives no visible area to center on, so the dialog is
            // centered on the screen instead.
            if (System.Windows.Application.Current.MainWindow.WindowState == System.Windows.WindowState.Minimized)
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else if (System.Windows.Application.Current.MainWindow.Visibility == System.Windows.Visibility.Hidden)
            {
                // The same reasoning applies when the main window is hidden: centering on an
                // invisible owner would place the dialog out of the user's context.
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else
            {
                // CenterOwner positions the dialog against the Owner property, which this class
                // never assigns, so it takes effect only when the caller sets Owner before showing
                // the window.
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }

            // Types 1 and 2 are two-button confirmations whose OK button gets the red square
            // style. Type 1 uses only text1, and type 2 fills all three lines from resources
            // k04–k06.
            if (m_type == 1)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k03").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString(); ;
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString(); ;
                // The explicit cast means the resource found under this key has to be a Style, or
                // null; any other object type makes the cast throw InvalidCastException.
                this.btn_ok.Style = (Style)Func.GetResource("RedButtonSquare", null);
            }
            else if (m_type == 2)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k04").ToString();
                this.text2.Text = Func.GetResource("OrderManager.DialogWindow.k05").ToString();
                this.text3.Text = Func.GetResource("OrderManager.DialogWindow.k06").ToString();
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString(); ;
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString(); ;
                this.btn_ok.Style = (Style)Func.GetResource("RedButtonSquare", null);
            }
            else if (m_type == 3)
            {
                // Types 3 to 16, together with 8001, share one pattern: a single line of text and
                // OK alone. Collapsing Cancel here is what later makes the Loaded handler zero the
                // second grid column.
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k07", "Change Price/Quantity Fail").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 4)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k08", "Margin Query Fail").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 5)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k09", "Position Query Fail").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 6)
            {
                // Type 6 writes no text at all, so text1 keeps whatever the XAML holds unless the
                // caller sets it after construction.
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 7)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k10", "Margin Query Timeout").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 8)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k11", "Position Query Timeout").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 8001)
            {
                // Code 8001 sits between 8 and 9 in the chain. Because each branch tests for
                // equality, where a code appears in the chain has no effect on which branch runs.
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.QueryCombPositionTimeout", "组合持仓重新查询逾时").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 9)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k12", "Short side cannot exercise").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 10)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k13", "Long avaliable qty is not enough").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 11)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k14", "Closed Position Query Timeout").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 12)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k15", "Closed Position Query Fail").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 13)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k16", "Closed Position Query Not Supported").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 14)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k19", "Not Supported").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 15)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k20", "Query Timeout").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 16)
            {
                this.text1.Text = Func.GetResource("OrderManager.DialogWindow.k21", "No Data").ToString();
                this.text2.Visibility = System.Windows.Visibility.Collapsed;
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 17)
            {
                // Type 17 fills only text2 and leaves text1 visible and unchanged, so the first
                // line comes from the XAML or from the caller. Cancel is collapsed, so OK is the
                // only choice.
                this.text2.Text = Func.GetResource("OrderManager.DialogWindow.k25", "柜台查询逾时/失败，请稍候再试").ToString();
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (m_type == 18)
            {
                //m_type==18 提醒是否申請履約    ====================
                this.alert.Visibility = System.Windows.Visibility.Visible;
                // Types 18 to 23 also make the alert element visible, and they keep both buttons.
                // Types 24 to 26 further down do not touch alert, so alert stays at its XAML
                // visibility for them.
                this.text2.Text = Func.GetResource("ExerciseWindow.k08", "是否申请虚值合约行权？").ToString();
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString();
            }
            else if (m_type == 19)
            {
                //m_type==19 提醒是否全刪委託單    ====================
                this.alert.Visibility = System.Windows.Visibility.Visible;
                // Types 19 and 22 use different resource keys (k28 and k31) but carry the same
                // literal text. Types 20 and 23 pair the same way, and so do 21 and 24. The branch
                // comments mark the second of each pair as the trade-detail variant.
                this.text2.Text = Func.GetResource("OrderManager.DialogWindow.k28", "確定將系統目前的委託單（包含部分成交）全部刪除？").ToString();
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString();
            }
            else if (m_type == 20)
            {
                //m_type==20 提醒是否市價追價    ====================
                this.alert.Visibility = System.Windows.Visibility.Visible;
                this.text2.Text = Func.GetResource("OrderManager.DialogWindow.k29", "市價成交可能有不成交或是滑價的風險！確定將系統目前的委託單（包含部分成交）全部以【市價】方式送出委託？").ToString();
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString();
            }
            else if (m_type == 21)
            {
                //m_type==21 提醒是否追價    ====================
                this.alert.Visibility = System.Windows.Visibility.Visible;
                this.text2.Text = Func.GetResource("OrderManager.DialogWindow.k30", "確定將系統目前的委託單（包含部分成交）全部以【追價】方式送出委託？").ToString();
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString();
            }
            else if (m_type == 22)
            {
                //m_type==22 提醒是否全刪委託單 (成交明細)   ====================
                this.alert.Visibility = System.Windows.Visibility.Visible;
                this.text2.Text = Func.GetResource("OrderManager.DialogWindow.k31", "確定將系統目前的委託單（包含部分成交）全部刪除？").ToString();
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString();
            }
            else if (m_type == 23)
            {
                //m_type==23 提醒是否市價追價 (成交明細)   ====================
                this.alert.Visibility = System.Windows.Visibility.Visible;
                this.text2.Text = Func.GetResource("OrderManager.DialogWindow.k32", "市價成交可能有不成交或是滑價的風險！確定將系統目前的委託單（包含部分成交）全部以【市價】方式送出委託？").ToString();
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString();
            }
            else if (m_type == 24)
            {
                //m_type==24 提醒是否追價 (成交明細)   ====================
                this.text2.Text = Func.GetResource("OrderManager.DialogWindow.k33", "確定將系統目前的委託單（包含部分成交）全部以【追價】方式送出委託？").ToString();
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString();
            }
            else if (m_type == 25)
            {
                //m_type==25 停止全部洗價中委託單 (成交明細)   ====================
                this.text2.Text = Func.GetResource("OrderManager.DialogWindow.k34", "停止洗價後，再重新啓動洗價委託時可能會有立即成交或觸發條件的可能，確定【停止】系統目前的全部洗價中委託單（包含部分成交）？").ToString();
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString();
            }
            else if (m_type == 26)
            {
                //m_type==26 重新啓動全部洗價委託單 (成交明細)   ====================
                this.text2.Text = Func.GetResource("OrderManager.DialogWindow.k35", "重新啓動洗價委託時可能會有立即成交或觸發條件的可能，確定【啓動】系統目前的全部已停止洗價的委託單？").ToString();
                this.text3.Visibility = System.Windows.Visibility.Collapsed;
                this.btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString();
                this.btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02").ToString();
            }

        }

        /// <summary>
        /// Runs once the window has loaded and assumes grid_buttons has at least two column
        /// definitions, since indexes 0 and 1 are used directly. Buttons hidden by showButton false
        /// are still Visible themselves, so that case changes nothing here.
        /// </summary>
        private void DialogWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.btn_ok.Visibility != System.Windows.Visibility.Visible || this.btn_cancel.Visibility != System.Windows.Visibility.Visible)
            {
                // Exactly one branch runs. If OK is hidden, column 0 collapses, and this branch
                // also wins when both buttons are hidden, so column 1 then keeps its width.
                if (this.btn_ok.Visibility != System.Windows.Visibility.Visible)
                {
                    this.grid_buttons.ColumnDefinitions[0].Width = new GridLength(0);
                }
                else if (this.btn_cancel.Visibility != System.Windows.Visibility.Visible)
                {
                    // Example with type 3: OK is visible and Cancel is collapsed. Column 1 gets
                    // width 0 and OK loses its margin, so it fills the remaining column without
                    // being pushed off center by spacing meant for two buttons.
                    this.grid_buttons.ColumnDefinitions[1].Width = new GridLength(0);
                    this.btn_ok.Margin = new Thickness(0);
                }
            }
        }

        /// <summary>
        /// For a window opened with ShowDialog, setting DialogResult closes it and makes ShowDialog
        /// return false. For a window opened with Show, WPF throws InvalidOperationException
        /// instead.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Closes the dialog with ShowDialog returning true. This is the only path in this class
        /// that signals confirmation, so callers act only on a true result.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
