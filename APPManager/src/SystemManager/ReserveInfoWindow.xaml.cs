/*
 * Lets the user view and replace the reserve info stored for one account. The constructor shows
 * the account name, sends a QueryReserveInfo general query and registers this window for messages
 * in that group. OnFrameworkMessageEx fills in the current value when a reply for the same account
 * arrives. OK sends a SetReserveInfo query with the typed text and closes with DialogResult true,
 * and the Closed handler unregisters the message group.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace APPManager.SystemManager
{
    /// <summary>
    /// ReserveInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReserveInfoWindow : Window
    {
        /// <summary>
        /// The account whose mask, built as SelectBrokerID-InventorID, is used both for sending
        /// queries and for matching replies.
        /// </summary>
        private ConnectionData data;

        public ReserveInfoWindow(ConnectionData _data)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            data = _data;
            this.text_acc.Text = data.InventorName + " (" + data.BrokerName + ")";
            // The answer arrives later as a framework message in the QueryReserveInfo group.
            QueryInfo();

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow") as System.Windows.Style;
            }
            // Called directly after the style may have changed, so the template's close button and
            // title bar get their handlers.
            this.OnApplyTemplate();
            this.Closed += ReserveInfoWindow_Closed;

            // Paired with UnRegisterMessage in the Closed handler.
            I4Framework.Func.RegisterMessage(this, "QueryReserveInfo");
        }

        private void ReserveInfoWindow_Closed(object sender, EventArgs e)
        {
            I4Framework.Func.UnRegisterMessage(this, "QueryReserveInfo");
        }
        private void QueryInfo()
        {
            // Example: broker "B" and inventor "I" give the mask "B-I" and the parameter
            // "ACCOUNT_MASK=B-I".
            string strAcctMask = data.SelectBrokerID + "-" + data.InventorID;
            string strParam = "ACCOUNT_MASK=" + strAcctMask;
            MainContent.QuoteAPI.GeneralQuery(QUOTE.QUERYTYPE.QUERY_ACCOUNT, "QueryReserveInfo", strParam, 0x01, strAcctMask);
            I4Framework.Func.SystemLogger(LogStatus.NORMAL, this, "GeneralQuery QueryReserveInfo strParam=" + strParam + " strAcctMask=" + strAcctMask);
        }
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            string strAcctMask = data.SelectBrokerID + "-" + data.InventorID;
            string strParam = textBox_newInfo.Text;
            // The new text is appended as the ReserveInfo parameter after the account mask.
            // Setting DialogResult then closes the dialog without waiting for a reply.
            string strPars = "ACCOUNT_MASK=" + strAcctMask + "&ReserveInfo=" + strParam;
            MainContent.QuoteAPI.GeneralQuery(QUOTE.QUERYTYPE.QUERY_ACCOUNT, "SetReserveInfo", strPars, 0x01, strAcctMask);
            I4Framework.Func.SystemLogger(LogStatus.NORMAL, this, "GeneralQuery SetReserveInfo strParam=" + strPars + " strAcctMask=" + strAcctMask);
            this.DialogResult = true;
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        public override void OnApplyTemplate()
        {
            // Both parts are optional in the template; a part that is missing is simply not wired
            // up.
            Button closeButton = this.GetTemplateChild("PART_Close") as Button;
            if (closeButton != null)
            {
                closeButton.Click += this.btn_close_Click;
            }
            Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titleBar != null)
                titleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hide keeps the window object alive and does not raise Closed.
            this.Hide();
        }
        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is not pressed;
                // the exception is logged instead of being propagated.
                this.DragMove();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "QueryReserveInfo")
                {
                    // A reply that does not parse to a JSON object is ignored, and missing ACCOUNT
                    // or ReserveInfo fields default to empty strings.
                    var jsonData = JsonConvert.DeserializeObject(MsgData.ToString()) as JObject;
                    if (jsonData != null)
                    {
                        string ACCOUNT = "";
                        string ReserveInfo = "";
                        if (jsonData["ACCOUNT"] != null)
                        {
                            ACCOUNT = jsonData["ACCOUNT"].ToString();
                        }
                        if (jsonData["ReserveInfo"] != null)
                        {
                            ReserveInfo = jsonData["ReserveInfo"].ToString();
                        }
                        // Only a reply whose ACCOUNT equals this window's mask updates the
                        // display.
                        if (data != null && data.SelectBrokerID + "-" + data.InventorID == ACCOUNT)
                        {
                            text_oldInfo.Text = ReserveInfo;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
