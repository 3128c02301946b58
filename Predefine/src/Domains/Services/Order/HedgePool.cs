/*
 * Bindable row model for one hedge pool entry. Every setter goes through Prism's SetProperty so
 * bound views see changes, and Status also raises change notices for its derived label and three
 * button flags. clone copies each settable property into a new instance, and update copies them
 * from another HedgePool into this one. Key is only a view of ReportID, so the position and pool
 * keys both resolve to the report ID. The other key methods build strings from Exchange, Symbol,
 * BrokerID and AccountID.
 */
using Prism.Mvvm;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class HedgePool : BindableBase
        , Interfaces.Services.Order.IHedgePoolTemplate
    {
        private bool _isSelected;
        private int _status;

        private string _displayMonitorAccount;
        private string _displayOrderAccount;
        private string _accountID;
        private string _brokerID;
        private string _exchange;
        private string _symbol;
        private int _execStatus;
        private decimal _totalRho;
        private decimal _totalVega;
        private decimal _totalTheta;
        private decimal _totalGamma;
        private decimal _totalDelta;
        private decimal _onWayDelta;
        private int _sendCount;
        private string _userKey;
        private long? _conditionDelta;
        private string _orderSymbolName;
        private string _orderSymbol;
        private string _orderAccount;
        private string _monitorSecurityName;
        private string _monitorSecurity;
        private string _monitorSecurityID;
        private string _monitorAccount;
        private int _dataType;
        private string _reportID;
        public string ReportID
        {
            get { return _reportID; }
            set { SetProperty(ref _reportID, value); }
        }
        public int DataType
        {
            get { return _dataType; }
            set { SetProperty(ref _dataType, value); }
        }
        public string MonitorAccount
        {
            get { return _monitorAccount; }
            set { SetProperty(ref _monitorAccount, value); }
        }
        public string MonitorSecurityID
        {
            get { return _monitorSecurityID; }
            set { SetProperty(ref _monitorSecurityID, value); }
        }
        public string MonitorSecurity
        {
            get { return _monitorSecurity; }
            set { SetProperty(ref _monitorSecurity, value); }
        }
        public string MonitorSecurityName
        {
            get { return _monitorSecurityName; }
            set { SetProperty(ref _monitorSecurityName, value); }
        }
        public string OrderAccount
        {
            get { return _orderAccount; }
            set { SetProperty(ref _orderAccount, value); }
        }
        public string OrderSymbol
        {
            get { return _orderSymbol; }
            set { SetProperty(ref _orderSymbol, value); }
        }
        public string OrderSymbolName
        {
            get { return _orderSymbolName; }
            set { SetProperty(ref _orderSymbolName, value); }
        }
        public long? ConditionDelta
        {
            get { return _conditionDelta; }
            set { SetProperty(ref _conditionDelta, value); }
        }
        public string UserKey
        {
            get { return _userKey; }
            set { SetProperty(ref _userKey, value); }
        }
        public int SendCount
        {
            get { return _sendCount; }
            set { SetProperty(ref _sendCount, value); }
        }
        public decimal OnWayDelta
        {
            get { return _onWayDelta; }
            set { SetProperty(ref _onWayDelta, value); }
        }
        public decimal TotalDelta
        {
            get { return _totalDelta; }
            set { SetProperty(ref _totalDelta, value); }
        }
        public decimal TotalGamma
        {
            get { return _totalGamma; }
            set { SetProperty(ref _totalGamma, value); }
        }
        public decimal TotalTheta
        {
            get { return _totalTheta; }
            set { SetProperty(ref _totalTheta, value); }
        }
        public decimal TotalVega
        {
            get { return _totalVega; }
            set { SetProperty(ref _totalVega, value); }
        }
        public decimal TotalRho
        {
            get { return _totalRho; }
            set { SetProperty(ref _totalRho, value); }
        }
        public int ExecStatus
        {
            get { return _execStatus; }
            set { SetProperty(ref _execStatus, value); }
        }
        /// <summary>
        /// The four extra notices fire after SetProperty even when the value did not change,
        /// because they are not gated on its result. Without them, bound status text and button
        /// states would keep showing the old status.
        /// </summary>
        public int Status
        {
            get { return _status; }
            set
            {
                SetProperty(ref _status, value);
                RaisePropertyChanged("StatusString");
                RaisePropertyChanged("DeleteBtnEnable");
                RaisePropertyChanged("ActiveBtnEnable");
                RaisePropertyChanged("ParkBtnEnable");
            }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
        /// <summary>
        /// The getter returns ReportID and the setter throws the value away, so assigning Key has
        /// no effect. Changing ReportID raises only "ReportID", never "Key", so bindings on Key are
        /// not refreshed.
        /// </summary>
        public string Key
        {
            get { return ReportID; }
            set { }
        }
        public string Symbol
        {
            get { return _symbol; }
            set { SetProperty(ref _symbol, value); }
        }
        public string Exchange
        {
            get { return _exchange; }
            set { SetProperty(ref _exchange, value); }
        }
        public string BrokerID
        {
            get { return _brokerID; }
            set { SetProperty(ref _brokerID, value); }
        }
        public string AccountID
        {
            get { return _accountID; }
            set { SetProperty(ref _accountID, value); }
        }
        public string DisplayOrderAccount
        {
            get { return _displayOrderAccount; }
            set { SetProperty(ref _displayOrderAccount, value); }
        }
        public string DisplayMonitorAccount
        {
            get { return _displayMonitorAccount; }
            set { SetProperty(ref _displayMonitorAccount, value); }
        }

        /// <summary>
        /// Fixed label lookup by status code; for example, Status 12 returns the fourth label. Any
        /// code not listed, such as 1, falls through to an empty string.
        /// </summary>
        public string StatusString
        {
            get
            {
                switch (Status)
                {
                    case 0:
                        return "刪";
                    case 11:
                        return "啟動中";
                    case 12:
                        return "停止";
                    case 21:
                        return "已觸發";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// True for every status except 0, including unlisted codes that show an empty label.
        /// </summary>
        public bool DeleteBtnEnable
        {
            get
            {
                return Status != 0;
            }
        }
        /// <summary>
        /// True only at status 12, and ParkBtnEnable only at 11, so at most one of the two is true
        /// at a time.
        /// </summary>
        public bool ActiveBtnEnable
        {
            get
            {
                return Status == 12;
            }
        }
        public bool ParkBtnEnable
        {
            get
            {
                return Status == 11;
            }
        }
        public HedgePool() { }
        /// <summary>
        /// The Key assignment in the initializer does nothing. The copy's Key comes from the
        /// ReportID that is copied a few lines later. All members are strings or value types, so
        /// changing a property on the copy does not change the original.
        /// </summary>
        public Interfaces.Services.Order.IHedgePoolTemplate clone()
        {
            return new HedgePool()
            {
                Key = Key,
                AccountID = AccountID,
                DisplayOrderAccount = DisplayOrderAccount,
                DisplayMonitorAccount = DisplayMonitorAccount,
                BrokerID = BrokerID,
                ConditionDelta = ConditionDelta,
                DataType = DataType,
                Exchange = Exchange,
                ExecStatus = ExecStatus,
                IsSelected = IsSelected,
                MonitorAccount = MonitorAccount,
                MonitorSecurityID = MonitorSecurityID,
                MonitorSecurityName = MonitorSecurityName,
                MonitorSecurity = MonitorSecurity,
                OnWayDelta = OnWayDelta,
                OrderAccount = OrderAccount,
                OrderSymbol = OrderSymbol,
                OrderSymbolName = OrderSymbolName,
                ReportID = ReportID,
                SendCount = SendCount,
                Status = Status,
                Symbol = Symbol,
                TotalDelta = TotalDelta,
                TotalGamma = TotalGamma,
                TotalRho = TotalRho,
                TotalTheta = TotalTheta,
                TotalVega = TotalVega,
                UserKey = UserKey,
            };
        }

        /// <summary>
        /// Does nothing when hp is null or is another IHedgePoolTemplate implementation, because
        /// the type pattern fails. Each assignment raises its own change notice when the value
        /// differs. Status is assigned late, so its derived notices fire after most fields are
        /// already updated.
        /// </summary>
        public void update(Interfaces.Services.Order.IHedgePoolTemplate hp)
        {
            if (hp is HedgePool target)
            {
                Key = target.Key;
                AccountID = target.AccountID;
                DisplayOrderAccount = target.DisplayOrderAccount;
                DisplayMonitorAccount = target.DisplayMonitorAccount;
                BrokerID = target.BrokerID;
                ConditionDelta = target.ConditionDelta;
                DataType = target.DataType;
                Exchange = target.Exchange;
                ExecStatus = target.ExecStatus;
                IsSelected = target.IsSelected;
                MonitorAccount = target.MonitorAccount;
                MonitorSecurityID = target.MonitorSecurityID;
                MonitorSecurityName = target.MonitorSecurityName;
                MonitorSecurity = target.MonitorSecurity;
                OnWayDelta = target.OnWayDelta;
                OrderAccount = target.OrderAccount;
                OrderSymbol = target.OrderSymbol;
                OrderSymbolName = target.OrderSymbolName;
                ReportID = target.ReportID;
                SendCount = target.SendCount;
                Status = target.Status;
                Symbol = target.Symbol;
                TotalDelta = target.TotalDelta;
                TotalGamma = target.TotalGamma;
                TotalRho = target.TotalRho;
                TotalTheta = target.TotalTheta;
                TotalVega = target.TotalVega;
                UserKey = target.UserKey;
            }
        }

        /// <summary>
        /// Uses a literal dash format instead of a shared constant; for example Exchange "E",
        /// Symbol "S", BrokerID "B", AccountID "A" gives "E-S-B-A". string.Format writes null parts
        /// as empty text, so a null Symbol gives "E--B-A".
        /// </summary>
        public string ToHedgePoolKey()
        {
            return string.Format("{0}-{1}-{2}-{3}",
                Exchange, Symbol, BrokerID, AccountID);
        }

        /// <summary>
        /// Passes Exchange, BrokerID and AccountID to the shared account key format in the same
        /// order that SlicedReport uses for its own fields. This lets a pool entry and a report on
        /// the same account produce equal keys.
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format(
                Constants.PuzzleConstant.AccountKeyFormat,
                Exchange,
                BrokerID,
                AccountID);
        }

        /// <summary>
        /// Same shared channel format and argument order as SlicedReport.ToChannelKey, with
        /// AccountID in the account slot.
        /// </summary>
        public string ToChannelKey()
        {
            return string.Format(
                Constants.PuzzleConstant.ChannelKeyFormat,
                Exchange, Symbol, BrokerID, AccountID);
        }

        /// <summary>
        /// Both this key and the pool key are just ReportID, read through Key.
        /// </summary>
        public string ToPositionKey()
        {
            return Key;
        }

        public string ToPoolKey()
        {
            return Key;
        }
    }
}
