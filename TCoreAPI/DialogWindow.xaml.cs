using System.Collections.Generic;
using System.Windows;
using I4Framework;

namespace TCoreAPI
{
    /// <summary>
    /// The standard modal message dialog. The plain form shows the caller's text (txtBlock1) with an
    /// optional check box, OK and Cancel; the coded form (the app manager's messages) shows the message
    /// of its kind from the culture resources "TCoreAPI.DialogWindow.&lt;kind&gt;" ("[appName]" and
    /// "[param1]" filled in), with OK alone or OK and Cancel.
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>Kinds named by the app manager.</summary>
        public enum WINDOWS_KIND
        {
            LOGOUT_RESET_TIME_CONFIRM
        }

        /// <summary>Coded messages of the connection window (numbers passed to the coded form).</summary>
        public enum Properties
        {
            PIN1Format = 3000,
            Yes_No_Cancel,
            ErrMsg_OnlyCanCreateTradeAccount
        }

        /// <summary>Open dialogs the app manager closes together (on logout, app start ...).</summary>
        public static List<Window> list_all_dialogWindow = new List<Window>();
        /// <summary>Open "password expires" dialogs.</summary>
        public static List<Window> list_90DAYSEXPIRENEEDCHANGE_dialogWindow = new List<Window>();

        /// <summary>The kind of a coded dialog: its number, 1000 + a Define.DialogType, 2000 + a WINDOWS_KIND; 0 for the plain form.</summary>
        public int m_type;
        public string ExeFileName = "";
        public string appId = "";
        public string appName = "";
        public string appCate = "";
        public string timeStamp = "";
        public string broker_acc = "";
        public bool is_ignore;
        public int count;
        /// <summary>Progress of a copy the dialog shows (progress bar).</summary>
        public DialogData dialogData;

        /// <param name="executeWindowCenter">Centre the dialog on its owner.</param>
        public DialogWindow(bool executeWindowCenter = true)
        {
            InitializeComponent();
            dialogData = new DialogData(this);
            if (executeWindowCenter)
            {
                // Takes effect with the Owner the caller sets before ShowDialog.
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        /// <summary>A coded message; without isShowCloseBtn only OK shows, isKeyboardYes makes Enter answer OK.</summary>
        public DialogWindow(int type, bool isShowCloseBtn = true, string appName = "", string param1 = "", bool isKeyboardYes = false)
            : this(true)
        {
            ShowCoded(type, type.ToString(), isShowCloseBtn, appName, param1, isKeyboardYes);
        }

        public DialogWindow(I4Framework.Define.DialogType type, bool isShowCloseBtn = true, string appName = "", string param1 = "", bool isKeyboardYes = false)
            : this(true)
        {
            ShowCoded(1000 + (int)type, type.ToString(), isShowCloseBtn, appName, param1, isKeyboardYes);
        }

        public DialogWindow(WINDOWS_KIND type, bool isShowCloseBtn = true, string appName = "", string param1 = "", bool isKeyboardYes = false)
            : this(true)
        {
            ShowCoded(2000 + (int)type, type.ToString(), isShowCloseBtn, appName, param1, isKeyboardYes);
        }

        private void ShowCoded(int type, string key, bool isShowCloseBtn, string appName, string param1, bool isKeyboardYes)
        {
            m_type = type;
            this.appName = appName ?? "";
            string text = Func.GetResource("TCoreAPI.DialogWindow." + key, "")?.ToString() ?? "";
            // The message body: callers fill its other placeholders ([VALUE], [COUNT] ...) in text3 afterwards.
            text3.Text = text.Replace("[appName]", this.appName).Replace("[param1]", param1 ?? "");
            stackPanel_text.Visibility = Visibility.Visible;
            txtBlock1.Visibility = Visibility.Collapsed;
            checkBox.Visibility = Visibility.Collapsed;
            btn_no.Visibility = Visibility.Collapsed;
            btn_cancel.Visibility = isShowCloseBtn ? Visibility.Visible : Visibility.Collapsed;
            btn_ok.IsDefault = isKeyboardYes;
        }

        /// <summary>Closes the dialog from outside (a loading dialog when its app has started).</summary>
        public void CloseDialog()
        {
            list_all_dialogWindow.Remove(this);
            Close();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Answer(true);
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            Answer(false);
        }

        /// <summary>Closes with the answer; a dialog opened with Show (not modal) just closes.</summary>
        private void Answer(bool result)
        {
            try
            {
                DialogResult = result;
            }
            catch (System.InvalidOperationException)
            {
                Close();
            }
        }

        /// <summary>The progress a dialog shows, as a copy's value of total.</summary>
        public class DialogData
        {
            private readonly DialogWindow owner;
            private int progressTotal, progressValue;

            public DialogData(DialogWindow owner)
            {
                this.owner = owner;
            }

            public int ProgressTotal
            {
                get { return progressTotal; }
                set { progressTotal = value; Show(); }
            }

            public int ProgressValue
            {
                get { return progressValue; }
                set { progressValue = value; Show(); }
            }

            private void Show()
            {
                owner.Dispatcher.Invoke(() =>
                {
                    owner.progress.Visibility = Visibility.Visible;
                    owner.progress.Maximum = progressTotal > 0 ? progressTotal : 1;
                    owner.progress.Value = progressValue;
                });
            }
        }
    }

    /// <summary>Kinds of dialog the app manager looks for among the open ones (DialogWindow.m_type).</summary>
    public static class DialogWindow_TYPE
    {
        public const int TYPE_LOADING = 1000 + (int)I4Framework.Define.DialogType.APP_LOADING;
    }
}
