// The member login of the app manager (TCoreLoginWindow5 and the automatic logins of AfterTCoreConnected).
// The login goes to the trading core's member service through the member-login API (memberAPI); the
// service answers with OnMemberStatus once the member is logged in (MainContent.memberAPI_OnMemberStatus).
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    public static partial class Common
    {
        /// <summary>Remember the member id (RememberID); forgetting the id forgets the password too.</summary>
        public static void SetRememberID(bool remember, CheckBox checkbox_rememberID, CheckBox checkbox_rememberPwd)
        {
            Func.SetAppCommonProperty("RememberID", remember ? "1" : "0");
            if (checkbox_rememberID != null)
                checkbox_rememberID.IsChecked = remember;
            if (!remember)
            {
                Func.SetAppCommonProperty("RememberPwd", "0");
                if (checkbox_rememberPwd != null)
                    checkbox_rememberPwd.IsChecked = false;
            }
        }

        /// <summary>Remember the password (RememberPwd); remembering the password remembers the id too.</summary>
        public static void SetRememberPwd(bool remember, CheckBox checkbox_rememberPwd, CheckBox checkbox_rememberID)
        {
            Func.SetAppCommonProperty("RememberPwd", remember ? "1" : "0");
            if (checkbox_rememberPwd != null)
                checkbox_rememberPwd.IsChecked = remember;
            if (remember)
            {
                Func.SetAppCommonProperty("RememberID", "1");
                if (checkbox_rememberID != null)
                    checkbox_rememberID.IsChecked = true;
            }
        }

        /// <summary>The saved password: the encoded form MainContent stores after a login ("ice:" + pwd_ice in MemberPwd2).</summary>
        public static void LoadSavedPwd()
        {
            string saved = Func.GetAppCommonProperty(CommonConstants.MemberPwd2, "").ToString();
            pwd_ice = saved.StartsWith("ice:") ? saved.Substring(4) : "";
        }

        /// <summary>Fills the login window from the remembered settings.</summary>
        public static void LoginWindowLoaded(CheckBox checkbox_rememberPwd, CheckBox checkbox_rememberID, TextBox text_id, PasswordBox text_pwd, Button btn_proxy, ComboBox combobox_server, ComboBox combobox_group, ComboBox combobox_connect)
        {
            bool rememberID = Func.GetAppCommonProperty("RememberID", "0").ToString() == "1";
            bool rememberPwd = Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "1";
            if (checkbox_rememberID != null)
                checkbox_rememberID.IsChecked = rememberID;
            if (checkbox_rememberPwd != null)
                checkbox_rememberPwd.IsChecked = rememberPwd;
            if (rememberID && text_id != null)
            {
                text_id.Text = GetMemberID();
                loginData.Id = text_id.Text;
            }
            if (rememberPwd)
                LoadSavedPwd();
        }

        /// <summary>The login of TCoreLoginWindow5: checks the input, then asks the member service.</summary>
        public static void DoLogin(ComboBox combobox_server, ComboBox combobox_group, ComboBox combobox_connect, TextBox text_id, PasswordBox text_pwd, object arg5, object arg6, object arg7, int type, bool isForceLogin = false, bool onlyLoginDCore = false, string forceLoginSid = "")
        {
            string id = text_id.Text.Trim();
            if (id == "" || text_pwd.Password == "")
            {
                loginData.ErrMsg = Func.GetResource("TCoreLogin.NoInputPassword", "").ToString();
                loginData.ShowErrMsg = true;
                return;
            }
            loginData.Id = id;
            loginData.ForceLogin = isForceLogin;
            string encoded = "";
            foreach (char ch in text_pwd.Password)
                encoded += (encoded.Length > 0 ? "|" : "") + MainContent.memberAPI.IceEncode(Convert.ToSByte(ch));
            pwd_ice = encoded;
            MemberLogin();
        }

        /// <summary>The local login (UseLocalLogin=1): the remembered member, without the login window.</summary>
        public static void DoLogin2()
        {
            loginData.Id = GetMemberID();
            LoadSavedPwd();
            MemberLogin();
        }

        /// <summary>The automatic login (AutoLogin=1) with the remembered member.</summary>
        public static void DoAutoLogin()
        {
            autoLogin = true;
            LoadSavedPwd();
            MemberLogin();
        }

        /// <summary>Sends the login to the member service; a refused login is shown in the login window's message.</summary>
        private static void MemberLogin()
        {
            loginData.LoginEnable = false;
            // A new attempt drops the message of the last one (the window shows it again after a logout).
            loginData.ShowErrMsg = false;
            int ret = MainContent.memberAPI.Login(loginData.Id, pwd_ice);
            Func.SystemLogger(Define.LogStatus.SYSTEM, "Common", new string[] { "[MemberLogin] id=" + loginData.Id + " return=" + ret });
            if (ret < 0)
            {
                loginData.ErrMsg = Func.GetResource("TCoreLogin.k042", "Login refused").ToString();
                loginData.ShowErrMsg = true;
                loginData.LoginEnable = true;
            }
        }
    }
}
