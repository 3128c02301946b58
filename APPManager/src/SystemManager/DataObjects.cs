// Data objects of the trade-account and greeks setting windows, as their code fills and binds them.
using TCoreAPI;

namespace APPManager.SystemManager
{
    /// <summary>Which certificate input a broker connection needs.</summary>
    public enum NeedCertType
    {
        None,
        NeedPIN,
        NeedPathPwd
    }

    /// <summary>One trade-account connection (broker, account, login inputs and status) shown by the connection windows.</summary>
    public class ConnectionData : NotifyData
    {
        /// <summary>
        /// String fields start as "" rather than null, so bound text and the key built in
        /// UpdateInventorName never hold a null.
        /// </summary>
        private string brokerID = "", brokerName = "", brokerGroup = "", inventorID = "", inventorName = "", accountType = "", accountStatus = "";
        private int autoLogin, status, lightStatus, autoCheckSettlement;
        /// <summary>
        /// EnableCancel and PasswordBoxEnable start true; the other flags and all int fields start
        /// at false or 0.
        /// </summary>
        private bool enableCancel = true, passwordBoxEnable = true, pinSamePwd, enableAutoExtend;

        public ConnectionData() { }

        /// <summary>
        /// Assigns through the properties, so each value passes through Set just as a later edit
        /// would.
        /// </summary>
        public ConnectionData(string BrokerID, string InventorID, string InventorName, int Status)
        {
            this.BrokerID = BrokerID;
            this.InventorID = InventorID;
            this.InventorName = InventorName;
            this.Status = Status;
        }

        /// <summary>
        /// Copy constructor; a null source leaves every member at its default.
        /// </summary>
        public ConnectionData(ConnectionData other)
        {
            if (other != null)
                MemberwiseCopy(other);
        }

        /// <summary>
        /// Copies the backing fields directly, so no Set call runs for them, then copies the plain
        /// auto-properties. BrokerType is dynamic, so both objects end up referring to the same
        /// instance.
        /// </summary>
        private void MemberwiseCopy(ConnectionData o)
        {
            brokerID = o.brokerID; brokerName = o.brokerName; brokerGroup = o.brokerGroup; inventorID = o.inventorID; inventorName = o.inventorName;
            accountType = o.accountType; accountStatus = o.accountStatus; autoLogin = o.autoLogin; status = o.status; lightStatus = o.lightStatus;
            autoCheckSettlement = o.autoCheckSettlement; enableCancel = o.enableCancel; passwordBoxEnable = o.passwordBoxEnable; pinSamePwd = o.pinSamePwd;
            enableAutoExtend = o.enableAutoExtend;
            AppID = o.AppID; BrokerType = o.BrokerType; CanDelete = o.CanDelete; Input_BrokerID = o.Input_BrokerID; InventorID_Quote = o.InventorID_Quote;
            Level = o.Level; LicenseKey = o.LicenseKey; NeedAppID = o.NeedAppID; NeedCert = o.NeedCert; NeedLicenseKey = o.NeedLicenseKey;
            NeedQuotePwd = o.NeedQuotePwd; PIN = o.PIN; Password = o.Password; Password_Quote = o.Password_Quote; SelectBrokerID = o.SelectBrokerID;
        }

        public string BrokerID { get => brokerID; set => Set(ref brokerID, value); }
        public string BrokerName { get => brokerName; set => Set(ref brokerName, value); }
        public string BrokerGroup { get => brokerGroup; set => Set(ref brokerGroup, value); }
        public string InventorID { get => inventorID; set => Set(ref inventorID, value); }
        public string InventorName { get => inventorName; set => Set(ref inventorName, value); }
        public string AccountType { get => accountType; set => Set(ref accountType, value); }
        public string AccountStatus { get => accountStatus; set => Set(ref accountStatus, value); }
        public int AutoLogin { get => autoLogin; set => Set(ref autoLogin, value); }
        public int Status { get => status; set => Set(ref status, value); }
        public int LightStatus { get => lightStatus; set => Set(ref lightStatus, value); }
        public int AutoCheckSettlement { get => autoCheckSettlement; set => Set(ref autoCheckSettlement, value); }
        public bool EnableCancel { get => enableCancel; set => Set(ref enableCancel, value); }
        public bool PasswordBoxEnable { get => passwordBoxEnable; set => Set(ref passwordBoxEnable, value); }
        public bool PINSamePwd { get => pinSamePwd; set => Set(ref pinSamePwd, value); }
        public bool EnableAutoExtend { get => enableAutoExtend; set => Set(ref enableAutoExtend, value); }
        /// <summary>
        /// From here on the members are plain auto-properties. Unlike those above, assigning them
        /// never calls Set.
        /// </summary>
        public string AppID { get; set; } = "";
        public dynamic BrokerType { get; set; }
        public bool CanDelete { get; set; }
        public string Input_BrokerID { get; set; } = "";
        public string InventorID_Quote { get; set; } = "";
        public string Level { get; set; } = "";
        public string LicenseKey { get; set; } = "";
        public bool NeedAppID { get; set; }
        /// <summary>
        /// Selects which certificate inputs apply: none, a PIN, or a path with a password.
        /// </summary>
        public NeedCertType NeedCert { get; set; }
        public bool NeedLicenseKey { get; set; }
        public string NeedQuotePwd { get; set; } = "";
        public string PIN { get; set; } = "";
        public string Password { get; set; } = "";
        public string Password_Quote { get; set; } = "";
        public string SelectBrokerID { get; set; } = "";

        /// <summary>Shows the name the user gave this account (ConnectSettingWindow saves it under "BrokerGroup-InventorID").</summary>
        public void UpdateInventorName()
        {
            // Looks up the name in section UserDefineAccountName of MainContent.user_setting_file,
            // keyed "BrokerGroup-InventorID". For example, group G1 and id 123 give key "G1-123".
            // An empty or missing entry leaves InventorName unchanged.
            string name = Util.ReadString("UserDefineAccountName", BrokerGroup + "-" + InventorID, "", MainContent.user_setting_file);
            if (!string.IsNullOrEmpty(name))
                InventorName = name;
        }
    }

    /// <summary>What the trade-account login windows bind: broker, id, certificate path and options.</summary>
    public class TradeAccountLoginData : NotifyData
    {
        private string broker = "", id = "", certPath = "";
        private bool pinSamePwd;
        /// <summary>
        /// Starts Collapsed, so the connect-type part stays hidden until code sets it.
        /// </summary>
        private System.Windows.Visibility connectTypeVisibility = System.Windows.Visibility.Collapsed;
        public string Broker { get => broker; set => Set(ref broker, value); }
        public string Id { get => id; set => Set(ref id, value); }
        public string CertPath { get => certPath; set => Set(ref certPath, value); }
        public bool PINSamePwd { get => pinSamePwd; set => Set(ref pinSamePwd, value); }
        public System.Windows.Visibility ConnectTypeVisibility { get => connectTypeVisibility; set => Set(ref connectTypeVisibility, value); }
    }

    /// <summary>One month row of the greeks setting grid.</summary>
    public class GreeksSettingData : NotifyData
    {
        /// <summary>
        /// All start at 0 until the grid fills them.
        /// </summary>
        private int model, underlyingType, averagedVolatility, volatilityForCalculation, autoRate, updateFreq;
        private double interestRate;

        /// <summary>
        /// Month, Product and GreeksID are get-only and fixed here, so they identify the row for
        /// its whole life. The other settings change through Set.
        /// </summary>
        public GreeksSettingData(string month, string product, string greeksID)
        {
            Month = month;
            Product = product;
            GreeksID = greeksID;
        }

        public string Month { get; }
        public string Product { get; }
        public string GreeksID { get; }
        public int Model { get => model; set => Set(ref model, value); }
        public int UnderlyingType { get => underlyingType; set => Set(ref underlyingType, value); }
        public int AveragedVolatility { get => averagedVolatility; set => Set(ref averagedVolatility, value); }
        public int VolatilityForCalculation { get => volatilityForCalculation; set => Set(ref volatilityForCalculation, value); }
        public double InterestRate { get => interestRate; set => Set(ref interestRate, value); }
        public int AutoRate { get => autoRate; set => Set(ref autoRate, value); }
        public int UpdateFreq { get => updateFreq; set => Set(ref updateFreq, value); }
    }
}
