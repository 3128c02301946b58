/*
 * Holds every setting for one order strategy as plain public fields, mostly strings that start
 * with default text, plus check-box flags, option codes and the brushes used to draw each control.
 * The fields have no logic of their own. A new instance gets its default times, values and colors
 * when it is built, and other code reads or writes them directly.
 */
using OptionLottery.TimePicker;
using OptionLottery.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;


namespace OptionLottery.Models
{


    public class OpenLotteryData
    {


        //StartTime
        public DateTime StartTime = DateTime.Now;
        /// <summary>
        /// The allowed window is stored as "HH:mm" text. The end is "24:00", which is not a valid
        /// time of day, so it has to be handled as text rather than parsed as a DateTime.
        /// </summary>
        public string StartTime_Start = "00:00";
        public string StartTime_End = "24:00";


        //StopTime
        public DateTime StopTime = DateTime.Now.AddMinutes(1);
        /// <summary>
        /// The stop window uses the same whole-day text range as the start window.
        /// </summary>
        public string StopTime_Start = "00:00";
        public string StopTime_End = "24:00";


        /// <summary>
        /// Stays null until something assigns it.
        /// </summary>
        public AnalogueTime SelectClockTime;


        //打開抽獎機的下單策略，請從文本框中取得字串
        public string StrategyTypeText;


        //策略的商品價位區間
        public string OptionRangeStart = "100";
        /// <summary>
        /// The range defaults to 100 through 200, kept as text just as the text box supplies it.
        /// </summary>
        public string OptionRangeStop = "200";


        //利潤區間策略的區間範圍，請從文本框中取得字串
        public string MarginDistribute;


        //行權價
        public string StrikePriceInD = "1";
        /// <summary>
        /// All four strike price offsets start at "1".
        /// </summary>
        public string StrikePriceInU = "1";
        public string StrikePriceOutD = "1";
        public string StrikePriceOutU = "1";


        //下單價格
        public string OrderPriceCustom = "0";
        /// <summary>
        /// The defaults are a target of 200 points or 15 percent. The implied volatility percentage
        /// starts at "0".
        /// </summary>
        public string TargetUpOrDownPoint = "200";
        public string TargetUpOrDownPer = "15";
        public string VolatilityImpliedPer = "0";
        /// <summary>
        /// These three start as null, not as an empty string.
        /// </summary>
        public string VolatilityCustom;
        public string RiskFreeRate;
        public string CashDividendRate;


        //下單單價上下限
        public string OrderUpperlimit = "200";
        public string OrderLowerlimit = "10";


        //一年交易天數
        public string TradeDays = "250";


        //一年天數
        public string CalendarDays = "365";


        //成交價格的跳動幅度
        public string SettingStopDealLimitPriceTick = "1";


        //停利成交價格的跳動幅度
        public string SettingCloasPosInfoByProfitLimitPriceTick = "1";


        //選擇下單帳號，用ComboBox
        public int AccountComboBoxIndex = -1;
        public ComboBoxDataViewModel AccountComboBoxItem;
        /// <summary>
        /// Each instance gets its own empty collection, so accounts added to one strategy do not
        /// show up in another.
        /// </summary>
        public ObservableCollection<ComboBoxDataViewModel> listAccountComboBox = new ObservableCollection<ComboBoxDataViewModel>();


        //選擇下單商品，用ComboBox
        public ComboBoxDataViewModel ProductComboBoxItem;
        /// <summary>
        /// Starts empty per instance, like the account list.
        /// </summary>
        public ObservableCollection<ComboBoxDataViewModel> listProductComboBox = new ObservableCollection<ComboBoxDataViewModel>();


        //CheckBoxStart
        public bool CheckBoxMonIsChecked;
        public bool CheckBoxTueIsChecked;
        public bool CheckBoxWedIsChecked;
        public bool CheckBoxThuIsChecked;
        public bool CheckBoxFriIsChecked;
        public bool CheckBoxStartIsChecked;


        //CheckBoxStop
        public bool CheckBoxStopIsChecked;
        public bool CheckBoxCancelOrderIsChecked;
        public bool CheckBoxDealIsChecked;


        //CheckBox行權價
        public bool CheckBoxStrikePriceAtIsChecked;
        public bool CheckBoxStrikePriceInIsChecked;
        public bool CheckBoxStrikePriceOutIsChecked;


        //CheckBox停利停損
        public bool CheckBoxProfitIsChecked;
        public bool CheckBoxLossIsChecked;
        public string TextBoxProfit = "10";
        public string TextBoxLoss = "10";


        //AddStrategyButtonText
        public string AddStrategyButtonText;


        //OrderPriceCal
        public bool OrderPriceCalEnabled;
        /// <summary>
        /// OrderPriceCalEnabled starts false, so these four foregrounds start with the
        /// disabled-text brush.
        /// </summary>
        public Brush OrderPriceCalEnabledForeground = OptionLotteryModule.Text_Enabled_Flase_Foreground;
        public Brush OrderPrice_TargetUpOrDown_Point_Foreground = OptionLotteryModule.Text_Enabled_Flase_Foreground;
        public Brush OrderPrice_TargetUpOrDown_Per_Foreground = OptionLotteryModule.Text_Enabled_Flase_Foreground;
        public Brush OrderPrice_VolatilityImplied_Per_Foreground = OptionLotteryModule.Text_Enabled_Flase_Foreground;


        //SettingDealLimit
        public bool SettingDealLimitEnable;
        /// <summary>
        /// Both deal-limit foregrounds start with the enabled-text brush while
        /// SettingDealLimitEnable starts false. Each flag and its brush are separate fields, so any
        /// change to one must set the other as well.
        /// </summary>
        public Brush Setting_Stop_Deal_Limit_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;
        public Brush Setting_CloasPosInfoByProfit_Limit_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;

        //CheckBox文字顏色是否與是否有被勾選有關
        public Brush CheckBox_StartTime_Mon_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StartTime_Tue_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StartTime_Wed_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StartTime_Thu_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StartTime_Fri_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StartTime_Start_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StopTime_Start_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StopTime_CancelOrder_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StopTime_Deal_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StrikePrice_At_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StrikePrice_In_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_StrikePrice_Out_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_Profit_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
        public Brush CheckBox_Loss_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;


        //打開抽獎機的下單策略，請從textBox中取得值
        public int objectType_CallOrPut = 1;


        //下單價格選項
        public int objectType_OrderPriceCusOrCal = 1;
        public int objectType_OrderPriceTarget = 1;
        public int objectType_OrderPriceTargetUpOrDown = 1;
        public int objectType_OrderPriceVolatility = 1;
        public int objectType_OrderPriceExpiryDate = 1;


        //設定成交限制選項
        public int objectType_SettingDealPrice = 1;
        public int objectType_SettingCloasPosInfoByProfit = 1;


        //成本跟未實現損益
        public string TextCost = "-";
        public string TextPnL = "-";
        public Brush TextPnL_Foreground = OptionLotteryModule.Foreground_Par;

    }
}
