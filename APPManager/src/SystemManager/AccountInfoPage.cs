// The account detail page that an account row opens (AccountListItem.JumpIntoAccountInfoPage): one shared page,
// filled by the row and refreshed by the trade-account events for the row it shows.
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    public class AccountInfoPage : UserControl
    {
        public static AccountInfoPage self = null;
        public AccountListItem accountListItem = null;
        public int status;
        public string brokerID = "";
        public string brokerName = "";
        public string account = "";
        public string accountName = "";
        public string password = "";
        public int BrokerType;
        private readonly TextBlock text_broker = new TextBlock();
        private readonly TextBlock text_account = new TextBlock();
        private readonly TextBlock text_status = new TextBlock();

        public AccountInfoPage()
        {
            var panel = new StackPanel();
            panel.Children.Add(text_broker);
            panel.Children.Add(text_account);
            panel.Children.Add(text_status);
            Content = panel;
            Loaded += (s, e) => UpdateAccountInfo(true);
        }

        /// <summary>Shows the broker, account and connection status the row last wrote into the page.</summary>
        public void UpdateAccountInfo(bool firstShow)
        {
            text_broker.Text = brokerName + " (" + brokerID + ")";
            text_account.Text = account + " " + accountName;
            text_status.Text = status.ToString();
        }
    }
}
