/*
 * Keeps the grid's list of short option positions on SSE and SZSE symbols current from
 * order-service callbacks, and sends covered-conversion requests for the selected row. OnPosition
 * and OnAccountUpdate maintain a per-account dictionary keyed "BrokerID-AccountID" and post each
 * change to the bound ObservableCollection through the view's SynchronizationContext. Two
 * per-exchange setting strings, read from an ini file at construction, decide which conversions
 * are allowed, both for the button enable flags and again in Send. SetService must be paired with
 * UnSetService, and view must be assigned before any callback arrives.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace PositionCoveredConvert.ViewModels
{
    public class PositionCoveredConvertViewModel : BindableBase
    {
        /// <summary>
        /// Set by the view's constructor; callbacks use its sync context to change positionDatas.
        /// </summary>
        public Views.PositionCoveredConvertView view;
        //交易服务对象
        private readonly IOrderService OrderService = PositionCoveredConvertModule.OrderService;
        //持仓数据绑定
        public ObservableCollection<PositionData> positionDatas = new ObservableCollection<PositionData>();
        //持仓数据字典 key：商品ID 获取当前商品的持仓信息
        private ConcurrentDictionary<string, Dictionary<string, PositionData>> dict_acc_position = new ConcurrentDictionary<string, Dictionary<string, PositionData>>();
        /// <summary>
        /// Looks for the ini under the application root first; the constructor falls back to the
        /// manager path when that file is missing.
        /// </summary>
        private string @file = I4Framework.Prop.AppRootPath + "CombPositionStrategySetting.ini";
        /// <summary>
        /// Per-exchange permission strings, tested for the characters "6" and "7" by Send and
        /// SetButtonEnableAndMaxQty. Left empty, they fail both checks, so no conversion is enabled
        /// or sent for that exchange.
        /// </summary>
        private string SSE_setting =  "";
        private string SZSE_setting = "";
        /// <summary>
        /// Transaction id of the last position query, set in ReloadPosition.
        /// </summary>
        private string m_txid= "";
        public PositionCoveredConvertViewModel()
        {
            if (!File.Exists(@file))
            {
                @file = I4Framework.Prop.AppManagerPath + "CombPositionStrategySetting.ini";
            }
            // Read once here, so edits to the ini apply only to view models created afterwards.
            SSE_setting = TCoreAPI.Util.ReadString("SSE", "TC.O.SSE", "", @file, "utf-8", 1024);
            SZSE_setting = TCoreAPI.Util.ReadString("SZSE", "TC.O.SZSE", "", @file, "utf-8", 1024);
        }
        /// <summary>
        /// Detaches the same three handlers SetService attaches; the view calls it from Dispose.
        /// </summary>
        public void UnSetService()
        {
            this.OrderService.OnPosition -= OrderService_OnPosition;
            this.OrderService.OnAccountUpdate -= this.OrderService_OnAccountUpdate;
            this.OrderService.OnCombPositionCount -= this.OrderService_OnCombPositionCount;
        }

        /// <summary>
        /// Each call adds another subscription, so calling it twice would deliver every event
        /// twice.
        /// </summary>
        public void SetService()
        {
            this.OrderService.OnPosition += OrderService_OnPosition;
            this.OrderService.OnAccountUpdate += this.OrderService_OnAccountUpdate;
            this.OrderService.OnCombPositionCount += this.OrderService_OnCombPositionCount;
        }
        /// <summary>
        /// Subscribed, but takes no action.
        /// </summary>
        private void OrderService_OnCombPositionCount(string accMask, int count)
        {
        }
        /// <summary>
        /// Drops every account the order service no longer reports, together with that account's
        /// rows.
        /// </summary>
        private void OrderService_OnAccountUpdate()
        {
            //获取交易账户列表
            List<TradingAccount> accounts = this.OrderService.GetTradingAccount();
            //生成当前key列表
            var accIds = new List<string>();
            foreach (TradingAccount item in accounts)
            {
                // Built in the same format as the key in OrderService_OnPosition, so the two can
                // be compared.
                accIds.Add(item.BrokerId + "-" + item.AccountId);
            }
            //校验需要删除的持仓数据
            //持仓数据key需要存在
            foreach (string key in this.dict_acc_position.Keys.ToList())
            {
                // Keys of accounts still present are left untouched; new accounts are added later
                // by OnPosition.
                if (!accIds.Contains(key))
                {
                    Dictionary<string, PositionData> dict;
                    dict_acc_position.TryRemove(key, out dict);
                    // Iterates a snapshot because removals are posted to the view's context and
                    // run later.
                    foreach (PositionData pd in positionDatas.Cast<PositionData>().ToList())
                    {
                        if (pd.BrokerID + "-" + pd.AccountID == key)

                            view.sync.Post(new System.Threading.SendOrPostCallback(_ =>
                            {
                                // Runs on the view's context, so the ObservableCollection is
                                // changed there rather than on the callback thread.
                                positionDatas.Remove(pd);
                            }), null);

                    }
                }
            }
        }
        /// <summary>
        /// Receives one position at a time and adds, updates or hides the matching row.
        /// </summary>
        private void OrderService_OnPosition(Position position, string txid, bool isLast)
        {
            bool Remove = false;
            // A position whose symbol has neither the .SSE. nor the .SZSE. segment is ignored
            // entirely.
            if (!(position.Symbol.Contains(".SSE.") || position.Symbol.Contains(".SZSE.")))
                return;
            // A row is hidden only when both short quantity and covered count are zero or less;
            // e.g. SumShortQty 0 with Covered 2 stays visible.
            if (position.SumShortQty <= 0 && position.Covered <= 0)
                Remove = true;
            string key = position.BrokerID + "-" + position.AccountID;

            // The account dictionary is created even for positions the .C. test below then skips.
            if (!this.dict_acc_position.ContainsKey(key))
                this.dict_acc_position[key] = new Dictionary<string, PositionData>();
            PositionData pd = null;
            // Only symbols containing .C. become rows; other positions end here.
            if (position.Symbol.Contains(".C."))
            {
                if (this.dict_acc_position[key].ContainsKey(position.Symbol))
                {
                    // An existing row is updated in place, so the grid's bound object keeps its
                    // identity.
                    this.dict_acc_position[key][position.Symbol].Update(position);
                    pd = this.dict_acc_position[key][position.Symbol];
                }
                else
                {
                    pd = new PositionData(position, this);
                    // The row stays in the dictionary even while hidden, so a later update for the
                    // same symbol re-adds the same object.
                    this.dict_acc_position[key][position.Symbol] = pd;
                }
                if (!Remove)
                {
                    view.sync.Post(new System.Threading.SendOrPostCallback(_ =>
                    {
                        // The Contains guard prevents duplicates when several updates for one
                        // symbol are posted before any of them runs.
                        if (!positionDatas.Contains(pd))
                            positionDatas.Add(pd);
                    }), null);
                }
                else
                {
                    view.sync.Post(new System.Threading.SendOrPostCallback(_ =>
                    {
                        if (positionDatas.Contains(pd))
                            positionDatas.Remove(pd);
                    }), null);
                }
            }

        }

        /// <summary>
        /// Upper limit for the convert-to-covered quantity; it starts at 1 and is reset by
        /// SetButtonEnableAndMaxQty.
        /// </summary>
        private int _MaxAvailableQty = 1;
        public int MaxAvailableQty
        {
            get { return _MaxAvailableQty; }
            set
            {
                SetProperty(ref _MaxAvailableQty, value, "MaxAvailableQty");
            }
        }
        private int _MaxCovered = 1;
        public int MaxCovered
        {
            get { return _MaxCovered; }
            set
            {
                SetProperty(ref _MaxCovered, value, "MaxCovered");
            }
        }
        /// <summary>
        /// Quantity chosen for convert-to-covered, which Send uses as VOLUME for strategy 7.
        /// </summary>
        private int _AvailableQty = 1;
        public int AvailableQty
        {
            get { return _AvailableQty; }
            set
            {
                SetProperty(ref _AvailableQty, value, "AvailableQty");
            }
        }
        /// <summary>
        /// Quantity chosen for restoring, which Send uses as VOLUME for strategy 8.
        /// </summary>
        private int _Covered = 1;
        public int Covered
        {
            get { return _Covered; }
            set
            {
                SetProperty(ref _Covered, value, "Covered");
            }
        }
        private bool _EnableConvertToNormal;
        public bool EnableConvertToNormal
        {
            get { return _EnableConvertToNormal; }
            set
            {
                SetProperty(ref _EnableConvertToNormal, value, "EnableConvertToNormal");
            }
        }
        private bool _EnableConvertToCovered;
        public bool EnableConvertToCovered
        {
            get { return _EnableConvertToCovered; }
            set
            {
                SetProperty(ref _EnableConvertToCovered, value, "EnableConvertToCovered");
            }
        }
        private PositionData _SelectedData;
        public PositionData SelectedData
        {
            get { return _SelectedData; }
            // Setting the selection to null skips the recompute, so the flags and quantities keep
            // their last values.
            set
            {
                SetProperty(ref _SelectedData, value, "SelectedData");
                if (_SelectedData != null)
                    this.SetButtonEnableAndMaxQty();
            }
        }
        /// <summary>
        /// Recomputes both enable flags and both quantity limits from the selected row and the
        /// exchange setting strings, then resets the entered quantities to those limits.
        /// </summary>
        public void SetButtonEnableAndMaxQty()
        {
            bool ConvertToNormal = false;
            bool ConvertToCovered = false;
            if (this.SelectedData != null)
            {
                if (this.SelectedData.AvailableQty > 0)
                {
                    ConvertToCovered = true;
                }
                if (this.SelectedData.Covered > 0)
                {
                    ConvertToNormal = true;
                }
                // The exchange setting can only switch a flag off: convert-to-covered needs "6"
                // and convert-to-normal needs "7" in that exchange's string. A symbol on neither
                // exchange keeps the quantity-based flags.
                if (this.SelectedData.Symbol.Contains(".SSE."))
                {
                    if (!SSE_setting.Contains("6"))
                        ConvertToCovered = false;
                    if (!SSE_setting.Contains("7"))
                        ConvertToNormal = false;
                }
                else if (this.SelectedData.Symbol.Contains(".SZSE."))
                {
                    if (!SZSE_setting.Contains("6"))
                        ConvertToCovered = false;
                    if (!SZSE_setting.Contains("7"))
                        ConvertToNormal = false;
                }
            }
            this.EnableConvertToCovered = ConvertToCovered;
            this.EnableConvertToNormal = ConvertToNormal;
            if (this.SelectedData != null)
            {
                // Example: ShortAvailable 10 and Covered 3 give MaxAvailableQty 7 and MaxCovered
                // 3, so the entry values become 7 and 3. If SSE_setting lacks "7", only
                // convert-to-covered is enabled for an SSE row.
                MaxAvailableQty = this.SelectedData.AvailableQty;
                MaxCovered = this.SelectedData.Covered;
            }
            else
            {
                MaxAvailableQty = 1;
                MaxCovered = 1;
            }
           
            // Overwrites whatever the user typed, so any update to the selected row resets the
            // entry fields.
            AvailableQty = MaxAvailableQty;
            Covered = MaxCovered;

        }
        /// <summary>
        /// Builds a query string for the selected row and sends it as an OPTCOMB general query;
        /// without a selection it does nothing.
        /// </summary>
        public void Send(int intStrategy)
        {

            if (this.SelectedData != null)
            {
                int intActionType = 1;
                string param = "SYMBOL=" + this.SelectedData.Symbol;
                //转备兑,SIDE=2平仓
                if (intStrategy == 7)
                {
                    
                    // The exchange check is repeated here, independent of whether the button was
                    // enabled.
                    if (this.SelectedData.Symbol.Contains(".SSE."))
                    {
                        if (!SSE_setting.Contains("6") )
                            return;
                    }
                    else if (this.SelectedData.Symbol.Contains(".SZSE."))
                    {
                        if ( !SZSE_setting.Contains("6"))
                            return;
                    }
                    param = param + "&SIDE=2";
                }

                //还原，SIDE=1开仓
                else if (intStrategy == 8)
                {
                    if (this.SelectedData.Symbol.Contains(".SSE."))
                    {
                        if (!SSE_setting.Contains("7"))
                            return;
                    }
                    else if (this.SelectedData.Symbol.Contains(".SZSE."))
                    {
                        if (!SZSE_setting.Contains("7"))
                            return;
                    }
                    param = param + "&SIDE=1";
                    // Only restoring on SZSE uses action type 2; every other case sends 1.
                    if (this.SelectedData.Symbol.Contains(".SZSE."))
                    {
                        intActionType = 2;
                    }
                }

                // Strategies other than 7 and 8 get no SIDE and volume 0.
                int intVolume = 0;
                if (intStrategy == 7)
                {
                    intVolume = this.AvailableQty;
                }
                else if (intStrategy == 8)
                {
                    intVolume = this.Covered;
                }

                // Example: strategy 7 on an SSE symbol with AvailableQty 5 yields
                // SYMBOL=<symbol>&SIDE=2&VOLUME=5&ACTIONTYPE=1&OPTCOMB_CODE=7&HedgeFlag=<flag>.
                param = param + "&VOLUME=" + intVolume.ToString();
                param = param + "&ACTIONTYPE=" + intActionType.ToString();
                param = param + "&OPTCOMB_CODE=" + intStrategy.ToString();
                param = param + "&HedgeFlag=" + this.SelectedData.HedgeFlag;
                // Targets the account by the same BrokerID-AccountID key the position dictionary
                // uses.
                string key = this.SelectedData.BrokerID + "-" + this.SelectedData.AccountID;
                TCoreAPI.Logger.Debug(this, "[Send] TradeAPI.GeneralQuery OPTCOMB " + param+" "+key);
                OrderService.GeneralQuery(1, "OPTCOMB", param, 1, key);
            }
        }
        /// <summary>
        /// Requests positions with empty filters and tags the query with an id taken from this
        /// object's hash code.
        /// </summary>
        public void ReloadPosition()
        {
            
            this.m_txid= GetHashCode().ToString();
            this.OrderService.QueryPosition(string.Empty, string.Empty, string.Empty, null, this.m_txid, false);
            
        }
    }
}
