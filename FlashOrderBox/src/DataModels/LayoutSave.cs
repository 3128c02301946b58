/*
 * A JSON config data class derived from ConfigJsonData that stores one flash order box layout. It
 * holds symbols and spread id, locked broker and account, order quantities, the show options for
 * the full and lite modes, the time window, chase count, five broker account slots, ATM parameters
 * and spread tick size. It has only auto-properties and initializers, with no logic. Several
 * values the view model keeps as bool or DateTime are strings here.
 */
using Predefine.Domains.Infrastructure.ConfigData;

namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// Initializer defaults apply as soon as an instance is created with new, before any stored
    /// values are assigned to it.
    /// </summary>
    public class LayoutSave : ConfigJsonData
    {
        /// <summary>
        /// The symbol and id fields have no initializer and stay null until set.
        /// </summary>
        public string Symbol { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string SpreadGuid { get; set; }
        public string LockBrokerID { get; set; }
        public string LockAccountID { get; set; }

        /// <summary>
        /// A free-form string with no default.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// 同步到同合约的窗口
        /// </summary>
        public string SyncSymbol { get; set; } = "0";

        /// <summary>
        /// 数字操作器类型
        /// </summary>
        public NumberSetterOperatingTypeEnum NumberSetterOperatingType { get; set; }

        /// <summary>
        /// 账号交易面板展示的分组
        /// </summary>
        public string ShowGroupAccountSetting { get; set; }

        /// <summary>
        /// Kept as a bool, while most of the option flags below are strings.
        /// </summary>
        public bool LockAcc { get; set; } //锁定账号

        /// <summary>
        /// 下单手数
        /// </summary>
        public int OrderQty { get; set; }

        /// <summary>
        /// 分组下单手数
        /// </summary>
        public string GroupOrderQty { get; set; }

        ///
        ///单一合约
        ///

        public string FlashOrderBox_ShowQuoteInfo { get; set; }
        /// <summary>
        /// This option and the others in the full-mode group are strings with no initializer, so
        /// they are null until set. The lite group below has the same options except
        /// ShowATMStrategy.
        /// </summary>
        public string FlashOrderBox_ShowMarketBidAskButton { get; set; }
        public string FlashOrderBox_ShowBidAskButton { get; set; }
        public string FlashOrderBox_ShowFlatButton { get; set; }
        public string FlashOrderBox_ShowCloseNetButton { get; set; }
        public string FlashOrderBox_ShowLockNetButton { get; set; }
        public string FlashOrderBox_ShowReverseButton { get; set; }
        public string FlashOrderBox_ShowAutoChasing { get; set; }
        public string FlashOrderBox_AutoCenterPrice { get; set; }
        public string FlashOrderBox_ShowATMStrategy { get; set; }

        ///
        ///精简模式
        ///
        public string FlashOrderBoxLite_ShowQuoteInfo { get; set; }
        /// <summary>
        /// Lite-mode options mirror the full-mode names after the FlashOrderBoxLite_ prefix; both
        /// groups exist side by side and are set separately.
        /// </summary>
        public string FlashOrderBoxLite_ShowMarketBidAskButton { get; set; }
        public string FlashOrderBoxLite_ShowBidAskButton { get; set; }
        public string FlashOrderBoxLite_ShowFlatButton { get; set; }
        public string FlashOrderBoxLite_ShowCloseNetButton { get; set; }
        public string FlashOrderBoxLite_ShowLockNetButton { get; set; }
        public string FlashOrderBoxLite_ShowReverseButton { get; set; }
        public string FlashOrderBoxLite_ShowAutoChasing { get; set; }
        public string FlashOrderBoxLite_AutoCenterPrice { get; set; }

        /// <summary>
        /// 过滤账户持仓报价(是否筛选)
        /// </summary>
        public string FilterPositionReportByAccount { get; set; } = "1";

        /// <summary>
        /// A string with no default.
        /// </summary>
        public string CheckTradeCost { get; set; }//费用检查
        /// <summary>
        /// The window switches are bools here, matching the view model's EnableStartTime and
        /// EndTime flags.
        /// </summary>
        public bool EnableStartTime { get; set; }//开始时间
        public bool EnableEndTime { get; set; }//结束时间
        /// <summary>
        /// The view model holds StartTime and EndTime as DateTime, so moving values between the two
        /// means formatting and parsing these strings.
        /// </summary>
        public string StartTime { get; set; }//开始时间段
        public string EndTime { get; set; }//结束时间段

        /// <summary>
        /// 持仓更改下拉框的默认值
        /// </summary>
        public string PositionEffect { get; set; } = "4";

        /// <summary>
        /// 追单次数
        /// </summary>
        public int ChaseTimes { get; set; } = 5;

        /// <summary>
        /// 经纪商账户A
        /// </summary>
        public string BrokerAccountA { get; set; }

        /// <summary>
        /// 经纪商账户B
        /// </summary>
        public string BrokerAccountB { get; set; }

        /// <summary>
        /// 经纪商账户C
        /// </summary>
        public string BrokerAccountC { get; set; }

        /// <summary>
        /// 经纪商账户D
        /// </summary>
        public string BrokerAccountD { get; set; }

        /// <summary>
        /// 经纪商账户E
        /// </summary>
        public string BrokerAccountE { get; set; }

        /// <summary>
        /// 并且档
        /// </summary>
        public int MergeTick { get; set; } = 1;

        /// <summary>
        /// ATM停损
        /// </summary>
        public int ATM_StopLoss { get; set; } = 10;

        /// <summary>
        /// 上加参数
        /// </summary>
        public int ATM_UpParam { get; set; } = 10;

        /// <summary>
        /// 下加参数
        /// </summary>
        public int ATM_DownParam { get; set; } = 10;

        /// <summary>
        /// 循环次数
        /// </summary>
        public int ATM_CycleCount { get; set; } = 10;

        /// <summary>
        /// 均线周期（一档时有效）
        /// </summary>
        public int ATM_Count { get; set; } = 1;

        /// <summary>
        /// 均线周期（非一档时有效）
        /// </summary>
        public int ATM_Gear { get; set; } = 10;

        /// <summary>
        /// 加价（非一档时有效）
        /// </summary>
        public int ATM_AddVolume2 { get; set; } = 10;

        /// <summary>
        /// Same names and types as the view model's SpreadTickSize and ModifiedSpreadTickSize; the
        /// decimal defaults to 0 and the flag to false.
        /// </summary>
        public decimal SpreadTickSize { get; set; }
        public bool ModifiedSpreadTickSize { get; set; }
    }
}
