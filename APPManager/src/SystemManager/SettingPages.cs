// The setting pages and windows of SystemManager that MainContent creates and shows, in the plainest
// layout, with only the members their callers use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>The commission setting page (shown by CommissionSettingWindow).</summary>
    public class CommissionSetting : UserControl
    {
    }

    /// <summary>The spread strategy setting page (shown by SpreadStrategySettingWindow).</summary>
    public class SpreadStrategySetting : UserControl
    {
    }

    /// <summary>The help page: each entry opens a help site in the browser (App_Show* member topics call them).</summary>
    public class Help : UserControl
    {
        private void Open(string key)
        {
            // HelpSite1 falls back to the WebSite property, as MainContent's "web_site" command reads it.
            string url = key == "HelpSite1"
                ? Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString(), false).ToString()
                : Func.GetAppGlobalPermanentData(key, "", false).ToString();
            if (string.IsNullOrEmpty(url))
                return;
            if (!url.ToLower().StartsWith("ex:"))
                url = "ex:" + url;
            MainContent.self.ShowWebPage(Application.Current.MainWindow, url, false, true);
        }

        public void grid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) { Open("HelpSite1"); }
        public void grid2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) { Open("HelpSite2"); }
        public void grid_school_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) { Open("HelpSite3"); }
        public void grid_onlineService_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) { Open("HelpSite4"); }
        public void grid_remoteDesktop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) { Open("HelpSite5"); }
    }

    /// <summary>The workspace page: saved layouts (AppLayout_&lt;name&gt;.txt) loaded by name.</summary>
    public class WorkSpace : UserControl
    {
        public static WorkSpace self;

        public WorkSpace()
        {
            self = this;
        }

        public void LoadLayout(string layoutName, string appid = null)
        {
            APPManager.LayoutSetting.RunLayout(layoutName, appid);
        }
    }

    /// <summary>The quote-account page: greeks engine and the quote groups' tables that QuoteInfoPageEX reads.</summary>
    public class QuoteAccountEX : UserControl
    {
        public static QuoteAccountEX self;
        public static string GreeksList = "";
        public static string default_greeksID = "";
        public static Dictionary<string, string> dict_brokerGroupName_greeksID = new Dictionary<string, string>();
        public static Dictionary<string, QuoteListHeaderEX> dict_quoteHeader = new Dictionary<string, QuoteListHeaderEX>();
        public static Dictionary<string, QuoteListItemEX> dict_quoteID_quoteListItem = new Dictionary<string, QuoteListItemEX>();
        public StackPanel stackPanel1 = new StackPanel();

        public QuoteAccountEX()
        {
            self = this;
            Content = new ScrollViewer { Content = stackPanel1 };
            // One quote-info page per quote group; the logout empties stackPanel1, so the pages are made again on the next show.
            Loaded += (s, e) =>
            {
                if (stackPanel1.Children.Count > 0)
                    return;
                foreach (string group in dict_quoteHeader.Keys.ToList())
                {
                    QuoteInfoPageEX page = new QuoteInfoPageEX { group = group };
                    stackPanel1.Children.Add(page);
                    page.UpdateAccountInfo();
                }
            };
        }

        public void StartGreekEngine()
        {
            MainContent.QuoteAdvAPI?.StartGreekEngine();
        }

        public void StopGreekEngine()
        {
            MainContent.QuoteAdvAPI?.StopGreekEngine();
        }

        /// <summary>Called after trade-account changes to refresh the quote accounts' connect state;
        /// no quote-account status query exists, so nothing is refreshed.</summary>
        public static void UpdateConnectQuoteStatus()
        {
        }
    }

    /// <summary>One row of the quote-info table (QuoteInfoPageEX): 1/0 flags as the table reads them.</summary>
    public class quoteTableItem
    {
        public int IsBackup { get; set; }
        public int IsDefault { get; set; }
        public string BrokerGroupName { get; set; }
        public string ServerAddress { get; set; }
        public int Status { get; set; }
        public string Memo { get; set; }
        public int MemoCode { get; set; }
        public QuoteListGroupItemEX QuoteGroupItem { get; set; }
        public string GreeksID { get; set; }
        public int NeedPassword { get; set; }

        public quoteTableItem(int isBackup, int isDefault, string brokerGroupName, string serverAddress, int status, string memo, int memoCode, QuoteListGroupItemEX quoteGroupItem, string greeksID, int needPassword)
        {
            IsBackup = isBackup;
            IsDefault = isDefault;
            BrokerGroupName = brokerGroupName;
            ServerAddress = serverAddress;
            Status = status;
            Memo = memo;
            MemoCode = memoCode;
            QuoteGroupItem = quoteGroupItem;
            GreeksID = greeksID;
            NeedPassword = needPassword;
        }
    }

    /// <summary>The quote groups of one header (group name such as "OptionData").</summary>
    public class QuoteListHeaderEX
    {
        public Dictionary<string, QuoteListGroupItemEX> dict_quoteListGroupItem = new Dictionary<string, QuoteListGroupItemEX>();
    }

    /// <summary>One quote service: its broker groups and their quote ids.</summary>
    public class QuoteListGroupItemEX
    {
        public string group = "";
        public string brokerGroupName = "";
        public string ServerAddress = "";
        public List<string> list_brokerGroupName = new List<string>();
        public Dictionary<string, QuoteListItemEX> dict_brokerGroupName_quoteListItem = new Dictionary<string, QuoteListItemEX>();
    }

    /// <summary>One quote id of a quote service and its connect state (status 1: connected).</summary>
    public class QuoteListItemEX
    {
        public string quoteid = "";
        public string group = "";
        public string brokerGroupName = "";
        public string greeksID = "";
        public int isDefault;
        public int isBackup;
        public int status;
        public int memoCode;
        public int needpassword;
    }

    /// <summary>Asks the password of a quote service that needs one and logs in through the quote-account API.</summary>
    public class QuoteLoginWindowEX : Window
    {
        private readonly QuoteListGroupItemEX groupItem;
        public TextBox textBox_id = new TextBox();
        public PasswordBox passwordBox_pwd = new PasswordBox();
        public Button btn_login = new Button { Content = "OK" };

        public QuoteLoginWindowEX(QuoteListGroupItemEX groupItem)
        {
            this.groupItem = groupItem;
            Title = groupItem.brokerGroupName;
            SizeToContent = SizeToContent.WidthAndHeight;
            var panel = new StackPanel { Margin = new Thickness(10), MinWidth = 240 };
            panel.Children.Add(textBox_id);
            panel.Children.Add(passwordBox_pwd);
            panel.Children.Add(btn_login);
            Content = panel;
            btn_login.Click += (s, e) => Login();
        }

        private void Login()
        {
            if (groupItem.list_brokerGroupName.Count > 0)
            {
                QuoteListItemEX item = groupItem.dict_brokerGroupName_quoteListItem[groupItem.list_brokerGroupName[0]];
                MainContent.QuoteAccountAPI?.LoginEX(item.quoteid, textBox_id.Text, passwordBox_pwd.Password, 1);
            }
            Close();
        }
    }



    /// <summary>The setting sections of the combined setting window.</summary>
    public static class SettingViewControl
    {
        public enum ItemGroupType { 軟體設定 = 0, 交易設定 = 1, 畫面佈局 = 2 }
    }

    /// <summary>The pages of the trade-settings section.</summary>
    public enum SettingItem交易設定
    {
        一般設定, 風險設定, 追單設定, 張數代入設定, 市場代號設定轉換, 指價設定, 標的清單設定, 倉位過渡設定, 靜置沖銷設定, DefaultAccount追單因子設定
    }

    /// <summary>All settings in one window: Context shows the page of the chosen section.</summary>
    public class AllSettingWindow : Window
    {
        public ContentControl Context = new ContentControl();
        // The quantity presets section shows the trade and the quote preference together.
        private readonly StackPanel preferences = new StackPanel();

        public AllSettingWindow()
        {
            Title = Func.GetResource("App.Name", "").ToString();
            Width = 900;
            Height = 650;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = Context;
        }

        /// <summary>Shows the page of a section (ItemGroupType) and, in the trade section, of an item (SettingItem交易設定; -1 for the first).</summary>
        public void ChangeSettingSection(int group, int item)
        {
            FrameworkElement page = null;
            preferences.Children.Clear();
            switch ((SettingViewControl.ItemGroupType)group)
            {
                case SettingViewControl.ItemGroupType.軟體設定: page = MainContent.page5; break;
                case SettingViewControl.ItemGroupType.畫面佈局: page = MainContent.page9; break;
                case SettingViewControl.ItemGroupType.交易設定:
                    switch ((SettingItem交易設定)item)
                    {
                        case SettingItem交易設定.風險設定: page = MainContent.riskSetting; break;
                        case SettingItem交易設定.追單設定: page = MainContent.chasingSetting; break;
                        case SettingItem交易設定.張數代入設定:
                            foreach (FrameworkElement preference in new FrameworkElement[] { MainContent.tradePreference, MainContent.quotePreference })
                            {
                                if (preference == null)
                                    continue;
                                if (preference.Parent is ContentControl host)
                                    host.Content = null;
                                preferences.Children.Add(preference);
                            }
                            page = preferences;
                            break;
                        case SettingItem交易設定.靜置沖銷設定: page = MainContent.slicedSetting; break;
                        case SettingItem交易設定.DefaultAccount追單因子設定: page = MainContent.page10; break;
                        case SettingItem交易設定.市場代號設定轉換: page = MainContent.marketConvertSetting; break;
                        case SettingItem交易設定.指價設定: page = MainContent.adjustedPriceSetting; break;
                        case SettingItem交易設定.標的清單設定: page = MainContent.investGropuSetting; break;
                        default: page = MainContent.generalSetting; break;
                    }
                    break;
            }
            if (page != null && page.Parent is ContentControl owner && owner != Context)
                owner.Content = null;
            Context.Content = page;
        }

        protected override void OnClosed(EventArgs e)
        {
            Context.Content = null;
            preferences.Children.Clear();
            base.OnClosed(e);
        }
    }

    /// <summary>The price display setting window.</summary>
    public class PriceDisplayWindow : Window
    {
        public PriceDisplayWindow()
        {
            Width = 500;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }

    /// <summary>The MCgo setting window.</summary>
    public class MCgoSettingWindow : Window
    {
        public MCgoSettingWindow()
        {
            Width = 500;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public void Reload()
        {
        }
    }

    /// <summary>Picks a broker group from BrokerList.ini (type 0: for a trade account, else a quote account).</summary>
    public class BrokerListWindow : Window
    {
        public BrokerListControl brokerList = new BrokerListControl();
        public int type;

        public BrokerListWindow(int type)
        {
            this.type = type;
            Width = 400;
            Height = 500;
            Content = brokerList;
        }
    }

    /// <summary>The searchable list of broker groups.</summary>
    public class BrokerListControl : UserControl
    {
        public TextBox textBox_search = new TextBox();
        public ListBox listBox_broker = new ListBox();

        public BrokerListControl()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(textBox_search, Dock.Top);
            panel.Children.Add(textBox_search);
            panel.Children.Add(listBox_broker);
            Content = panel;
            textBox_search.TextChanged += (s, e) => GetBrokerList();
        }

        public void GetBrokerList()
        {
            new ReadINI.BrokerList();
            string filter = textBox_search.Text.Trim();
            listBox_broker.ItemsSource = ReadINI.BrokerList.dict_BrokerList
                .Where(b => filter == "" || b.Value.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 || b.Key.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(b => b.Value).ToList();
        }
    }
}
