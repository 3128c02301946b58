/*
 * Shows one linked trade account as a clickable list row. The constructor hooks the row grid to
 * JumpIntoAccountInfoPage and the delete image to a confirm-then-remove handler. Opening the row
 * copies its public fields into the shared AccountInfoPage instance and shows that page in the
 * host chosen by MainContent settings. Deleting removes the account through MainContent.memberAPI
 * and then publishes an App_TradeAccountUpdate topic.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using I4Framework;
using TCoreAPI;

using System.Xml;
using System.DirectoryServices;
using System.Management;
using System.Windows.Interop;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace APPManager.SystemManager
{
    /// <summary>
    /// AccountListItem.xaml 的互動邏輯
    /// </summary>
    public partial class AccountListItem : UserControl
    {
        public bool canDelete = true;

        /// <summary>
        /// These fields are copied into AccountInfoPage when the row is opened; brokerID and
        /// account also name the account that a delete removes.
        /// </summary>
        public int status;
        public string brokerID;
        public string brokerName;
        public string account;
        public string accountName;
        public string password;
        public int autoLogin;
        public int BrokerType;

        public AccountListItem()
        {
            InitializeComponent();
            grid.MouseLeftButtonUp += new MouseButtonEventHandler(grid_MouseLeftButtonUp);

            image_delete.MouseLeftButtonUp += image_delete_MouseLeftButtonUp;
            
        }
     
        /// <summary>
        /// Only a true DialogResult removes the account and publishes the update; a cancelled or
        /// closed dialog goes straight to clearing the gray overlay.
        /// </summary>
        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //confirm dialog
                DialogWindow d2 = new DialogWindow(35, true, "", "");
                // The main window becomes the owner only once it has loaded; otherwise the dialog
                // opens unowned.
                if (Application.Current.MainWindow.IsLoaded== true )
                {   d2.Owner = Application.Current.MainWindow;
                }
                d2.ShowDialog();
                if (d2.DialogResult==true)
                {
                    MainContent.memberAPI.RemoveTradeAccount(brokerID, account);
                    // When Common.IsTW is set, the investor ID is masked with MaskID before it is
                    // logged.
                    if (Common.IsTW)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "memberAPI.RemoveTradeAccount BrokerID=" + brokerID + " InventorID=" + TCoreAPI.Util.MaskID(account) });
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "memberAPI.RemoveTradeAccount BrokerID=" + brokerID + " InventorID=" + account });
                    }
                    //open & edit status(book status)
                    try
                    {
                        // The payload is a one-element array serialized without indentation, e.g.
                        // [{"BrokerID":"B1","InventorID":"A1","InventorName":"N","Status":0}],
                        // with Status 0 for the removed account.
                        JArray data = new JArray();
                        JObject jo = new JObject();
                        jo["BrokerID"] = brokerID;
                        jo["InventorID"] = account;
                        jo["InventorName"] = accountName;
                        jo["Status"] = 0;
                        data.Add(jo);
                        string topic_v = data.ToString(Newtonsoft.Json.Formatting.None);

                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "send topic App_TradeAccountUpdate " + Const.V1_PARM + " " + topic_v });
                        { object is_success = "";MainContent.memberAPI.TopicPublish("App_TradeAccountUpdate", Const.V1_PARM, topic_v, ref is_success); }
                    }
                    catch (Exception e2)
                    {
                        // A failed publish is logged and swallowed here, so the overlay below is
                        // still cleared.
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { e2.Message + System.Environment.NewLine + e2.StackTrace });
                    }

                }
                MainContent.GrayWindow(false);
                // Marking the event handled keeps it from reaching bubbling-route handlers that do
                // not ask for handled events.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            text1.Text = accountName;
            text2.Text = brokerName;

            // The broker name follows text1's current size, drawn one unit smaller.
            text2.FontSize = text1.FontSize -1;
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            JumpIntoAccountInfoPage();
        }

        /// <summary>
        /// 避免雙條交易帳號流程, 做此function外部呼叫
        /// </summary>
        public void JumpIntoAccountInfoPage()
        {
            try
            {
                // The click is ignored whenever TradeAccount.self.btn_done is visible.
                if ((TradeAccount.self.btn_done.Visibility == Visibility.Visible))
                {
                    return;
                }

                // The page is created once and reused, so each row overwrites the same page's
                // fields before showing it.
                if (AccountInfoPage.self == null)
                {
                    AccountInfoPage.self = new AccountInfoPage();
                }

                AccountInfoPage.self.status = this.status;
                AccountInfoPage.self.brokerID = this.brokerID;
                AccountInfoPage.self.brokerID = this.brokerID;
                AccountInfoPage.self.brokerName = this.brokerName;
                AccountInfoPage.self.account = this.account;
                AccountInfoPage.self.accountName = this.accountName;
                AccountInfoPage.self.password = this.password;
                AccountInfoPage.self.accountListItem = this;
                AccountInfoPage.self.BrokerType = BrokerType;

                // NewAppManager "1" or "2", or MainWindowPostfix "4", shows the page inside
                // SystemSettingPage; any other setting puts it in MainContent's content area.
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = AccountInfoPage.self;
                }
                else
                {
                    MainContent.self.Context.Content = AccountInfoPage.self;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

 
    }
}
