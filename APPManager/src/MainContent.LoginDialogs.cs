/*
 * These members of the MainContent control show and close the dialogs around login: a
 * weak-password notice, a post-login announcement, account-lock, forced-logout and
 * forced-password-change messages, and the shared loading dialog held in Common. Most dialog text
 * and flags come from shared Common state such as Common.loginData and Common.isWeakPwd. The
 * window that owns a dialog is chosen from the application's main window or loginWin. Each method
 * wraps its work in try/catch and sends exceptions to Func.SystemLogger with message and stack
 * trace, so callers never see them. Two nested data classes hold a per-app window layout record
 * and a trading account record.
 */
using I4Framework;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for MainContent.xaml
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Shows the weak-password dialog only when Common.isWeakPwd is set, using Show rather than
        /// ShowDialog so the caller is not blocked.
        /// </summary>
        private void ProcessLastMsg()
        {

            try
            {
                if (Common.isWeakPwd)
                {
                    DialogWindow w = new DialogWindow(65, true, "", "", true);
                    try
                    {
                        // The main window becomes owner only when DoNotShowMainWindow is not "1"
                        // and that window is loaded. If reading Application.Current.MainWindow
                        // throws, the inner catch centres the dialog on screen and puts it in the
                        // taskbar so an unowned dialog can still be found.
                        if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                            w.Owner = System.Windows.Application.Current.MainWindow;
                        // When MainWindowPostfix is "4", the dialog is centred on screen even if
                        // an owner was set.
                        if (MainWindowPostfix == "4")
                            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception)
                    {
                        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        w.ShowInTaskbar = true;
                    }
                    // Setting Topmost, then Show and Activate, then clearing Topmost brings the
                    // dialog to the front once without pinning it above every other window
                    // afterwards.
                    w.Topmost = true;
                    w.Show();
                    w.Activate();
                    w.Topmost = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (this), ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Delegates to Common.LoadSavedPwd and only adds error logging.
        /// </summary>
        private void LoadSavedPwd()
        {
            try
            {
                Common.LoadSavedPwd();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (this), ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Nulling Common.loadingDialog after Close means a later call finds nothing to close and
        /// will not close the same window twice.
        /// </summary>
        private void CloseLoadingDialog()
        {
            try
            {
                if (Common.loadingDialog != null)
                {
                    Common.loadingDialog.Close();
                    Common.loadingDialog = null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (this), ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //弹出登录后公告窗口
        private void PopLoginNotice3()
        {
            // Shows the announcement shown after login as a modal dialog.
            try
            {
                // The extra data string joins Common.id and maxcc with '|'; for example, id "A01"
                // and maxcc 3 give "A01|3".
                DialogWindow w = new DialogWindow(94, true, "", Common.id + "|" + maxcc.ToString(), true);
                // When the login window is loaded, the dialog centres on it and stays out of the
                // taskbar. Otherwise it centres on screen and appears in the taskbar.
                if (loginWin != null && loginWin.IsLoaded)
                {
                    w.Owner = loginWin;
                    w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    w.ShowInTaskbar = false;
                }
                else
                {
                    w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    w.ShowInTaskbar = true;
                }
                // The banner link comes from global permanent data and defaults to empty. When it
                // is empty, Cancel is hidden and OK is relabelled from resource APPM.k922, so the
                // dialog becomes a plain acknowledgment.
                string LogingBannerLinkUrl = Func.GetAppGlobalPermanentData("LogingBannerLinkUrl", "", false);
                if (string.IsNullOrEmpty(LogingBannerLinkUrl))
                {
                    w.btn_cancel.Visibility = Visibility.Collapsed;
                    w.btn_ok.Content = (I4Framework.Func.GetResource("APPM.k922", (object)"确认")).ToString();
                }
                else
                {
                    // The handler is attached before ShowDialog, so pressing OK starts the
                    // iexplore process with the banner link as its argument.
                    w.btn_ok.Click += (sender, r) =>
                    {
                        Process.Start("iexplore", LogingBannerLinkUrl);
                    };
                }
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (this), ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Performs the same close-and-clear on the shared Common.loadingDialog as
        /// CloseLoadingDialog.
        /// </summary>
        private void CloseLoadingDialog2()
        {
            try
            {
                if (Common.loadingDialog != null)
                {
                    Common.loadingDialog.Close();
                    Common.loadingDialog = null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (this), ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //380443 帐号被锁定，登录提示失败
        private void DisplayELoginLk()
        {
            // Shows Common.loginData.ErrMsg in a modal dialog 350 wide.
            try
            {
                TCoreAPI.DialogWindow ErrDialog = new TCoreAPI.DialogWindow(false);
                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                    ErrDialog.Owner = System.Windows.Application.Current.MainWindow;
                // loginWin is assigned after the main window, so it wins as owner whenever it is
                // loaded.
                if (loginWin.IsLoaded)
                    ErrDialog.Owner = loginWin;
                ErrDialog.txtBlock1.Text = Common.loginData.ErrMsg;
                ErrDialog.Width = 350;
                ErrDialog.ShowDialog();
                // Only a true DialogResult, meaning the user confirmed, triggers anything further.
                // In that case DoLogin(true) is called again on loginWin when it is a
                // TCoreLoginWindow5. Cancelling or closing the dialog ends the method.
                if (ErrDialog.DialogResult.HasValue && ErrDialog.DialogResult.Value)
                {
                    TCoreLoginWindow5 inst = loginWin as TCoreLoginWindow5;
                    if (inst != null)
                    {
                        inst.DoLogin(true);
                    }
                    else
                    {
                        TCoreLoginWindow5 inst2 = loginWin as TCoreLoginWindow5;
                        if (inst2 != null)
                        {
                            inst2.DoLogin(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (this), ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        //361756 登录：MG用户需要强制退出，通过滚存的提示做强制退出
        private void DisplayELogOut1()
        {
            try
            {
                // Uses the same owner choice and message source as the other error dialogs.
                TCoreAPI.DialogWindow ErrDialog = new TCoreAPI.DialogWindow(false);
                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                    ErrDialog.Owner = System.Windows.Application.Current.MainWindow;
                if (loginWin.IsLoaded)
                    ErrDialog.Owner = loginWin;
                // The No button is hidden, so the only choice is to acknowledge. Nothing runs
                // after the dialog closes.
                ErrDialog.btn_no.Visibility = Visibility.Collapsed;
                ErrDialog.txtBlock1.Text = Common.loginData.ErrMsg;
                ErrDialog.Width = 350;
                ErrDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (this), ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        //275828 強制變更密碼【客戶端】 I4Trader上游通知MG強制變更密碼，登入之後會跳出提示訊息，請按確認後，提示開啟網頁
        private void DisplayELoginErrAndJump()
        {
            // Follows the same flow as DisplayELoginLk: show Common.loginData.ErrMsg, then on
            // confirmation call DoLogin(true) on a TCoreLoginWindow5 login window.
            try
            {
                TCoreAPI.DialogWindow ErrDialog = new TCoreAPI.DialogWindow(false);
                if (DoNotShowMainWindow != "1" && System.Windows.Application.Current.MainWindow.IsLoaded)
                    ErrDialog.Owner = System.Windows.Application.Current.MainWindow;
                if (loginWin.IsLoaded)
                    ErrDialog.Owner = loginWin;
                ErrDialog.txtBlock1.Text = Common.loginData.ErrMsg;
                ErrDialog.Width = 350;
                ErrDialog.ShowDialog();
                if (ErrDialog.DialogResult.HasValue && ErrDialog.DialogResult.Value)
                {
                    TCoreLoginWindow5 inst = loginWin as TCoreLoginWindow5;
                    if (inst != null)
                    {
                        inst.DoLogin(true);
                    }
                    else
                    {
                        TCoreLoginWindow5 inst2 = loginWin as TCoreLoginWindow5;
                        if (inst2 != null)
                        {
                            inst2.DoLogin(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (this), ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void JumpToActivatePage_UserLogin()
        {
            try
            {
                // Reads the page address from global permanent data key MemberActivateUrl and
                // opens it through ShowWebPage, passing loginWin as the window argument.
                ShowWebPage(loginWin,Func.GetAppGlobalPermanentData("MemberActivateUrl"));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (this), ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Holds one window placement for an app: position, size, status, user id and layout name.
        /// Status starts at 1, and every other field starts at zero or empty.
        /// </summary>
        public class layout_appid
        {
            private string _appid = "";
            private int _x = 0;
            private int _y = 0;
            private int _width = 0;
            private int _height = 0;
            private int _status = 1;
            private string _uid = "";
            private string _layout_name = "";

            /// <summary>
            /// Resets every field except _layout_name to the same values the field initializers
            /// already set.
            /// </summary>
            public layout_appid()
            {
                _appid = "";
                _x = 0;
                _y = 0;
                _width = 0;
                _height = 0;
                _status = 1;
                _uid = "";
            }

            public string appid { get => _appid; set => _appid = value; }
            public int x { get => _x; set => _x = value; }
            public int y { get => _y; set => _y = value; }
            public int width { get => _width; set => _width = value; }
            public int height { get => _height; set => _height = value; }
            public int status { get => _status; set => _status = value; }
            public string uid { get => _uid; set => _uid = value; }
            public string layout_name { get => _layout_name; set => _layout_name = value; }
        }

        /// <summary>
        /// Plain holder for one account's server, account name, password and Encode value, with
        /// public fields and no validation.
        /// </summary>
        public class TradingAccount
        {
            public string Server;
            public string Account;
            public string Password;
            public int Encode;

            public TradingAccount()
            {
            }
        }
    }
}
