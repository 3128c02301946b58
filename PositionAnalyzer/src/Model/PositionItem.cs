/*
 * Carries one row of the position analyzer, either a held position or a simulated one (IsSim), as
 * plain settable properties with no change notification of its own. Most greeks and profit figures
 * exist twice: a decimal for calculation and a preformatted string for display. Nothing here keeps
 * the two in step. The sim fields pair observable lists of combo-box items with the item currently
 * chosen from each, so a sim row carries its month, strike and type choices alongside the figures
 * they produce.
 */
using PositionAnalyzer.Enums;
using Puzzle.Predefine.Domains.Services.Order;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace PositionAnalyzer.Model
{
    /// <summary>
    /// The state behind PositionItemViewModel: one position or sim row with its quantities, prices, greeks and their display strings, and the month/strike/type choices of a sim.
    /// </summary>
    public class PositionItem
    {
        public bool IsVisible { get; set; }
        public string Account { get; set; }
        public string Exchange { get; set; }
        public string Symbol { get; set; }
        public string SymbolName { get; set; }
        /// <summary>
        /// Averages, market value, quantities, strike, EndDate, ImpVol, last price and point value
        /// are stored only as text, so arithmetic on them needs parsing first. TodayProfit through
        /// TimeValue hold the numeric side.
        /// </summary>
        public string BuyAvg { get; set; }
        public string SellAvg { get; set; }
        public string OpenAvg { get; set; }
        public string MarketValue { get; set; }
        public decimal TodayProfit { get; set; }
        public decimal FloatProfitByTrade { get; set; }
        public decimal EndTheoryByTrade { get; set; }
        public decimal TheoPnLByTrade { get; set; }
        public decimal Theory { get; set; }
        public decimal CurrentPNL { get; set; }
        public decimal ForwardPNL { get; set; }
        public decimal Delta { get; set; }
        public decimal Gamma { get; set; }
        public decimal Gamma1PercentageDollar { get; set; }
        public decimal Delta1PercentageDollar { get; set; }
        public decimal Vanna1PercentageDollar { get; set; }
        public decimal Charm { get; set; }
        public decimal Vanna { get; set; }
        public decimal Vomma { get; set; }
        public decimal Speed { get; set; }
        public decimal Zomma { get; set; }
        public decimal Theta { get; set; }
        public decimal Vega { get; set; }
        public decimal Rho { get; set; }
        public decimal TimeValue { get; set; }
        /// <summary>
        /// Each of these strings mirrors the decimal with the same stem above, except
        /// PosDeltaString, which has no decimal here. Assigning a decimal leaves its string
        /// unchanged, so both must be set together or the display shows the old figure.
        /// </summary>
        public string CurrentPNLString { get; set; }
        public string ForwardPNLString { get; set; }
        public string TheoryString { get; set; }
        public string DeltaString { get; set; }
        public string PosDeltaString { get; set; }
        public string GammaString { get; set; }
        public string Gamma1PercentageDollarString { get; set; }
        public string Delta1PercentageDollarString { get; set; }
        public string Vanna1PercentageDollarString { get; set; }
        public string CharmString { get; set; }
        public string VannaString { get; set; }
        public string VommaString { get; set; }
        public string SpeedString { get; set; }
        public string ZommaString { get; set; }
        public string ThetaString { get; set; }
        public string VegaString { get; set; }
        public string RhoString { get; set; }
        public string TimeValueString { get; set; }
        public string TodayProfitString { get; set; }
        public string FloatProfitByTradeString { get; set; }
        public string EndTheoryByTradeString { get; set; }
        public string TheoPnLByTradeString { get; set; }
        public string SymbolType { get; set; }
        public string Strike { get; set; }
        public string EndDate { get; set; }
        public string BuyQty { get; set; }
        public string SellQty { get; set; }
        public string ImpVol { get; set; }
        public string LastPrice { get; set; }
        public string PointValue { get; set; }
        /// <summary>
        /// NetPos is the integer count and NetPosString its display. NetPosIncrement is a separate
        /// integer, and nothing here adds it to NetPos.
        /// </summary>
        public int NetPos { get; set; }
        public int Quantity { get; set; }
        public BSType BSType { get; set; }
        public string NetPosString { get; set; }
        public int NetPosIncrement { get; set; }
        public bool NeedAnalyze { get; set; }
        public bool IsSim { get; set; }
        public bool CanZeroPos { get; set; }
        public bool IsShowPriceType { get; set; }
        public decimal AvgPrice { get; set; }
        public decimal TickSize { get; set; }
        /// <summary>
        /// ComboBoxItem is a WPF control, so each instance belongs to the thread that created it
        /// and must be created and read on the UI thread. The selected items start null and are not
        /// checked against the lists below.
        /// </summary>
        public ComboBoxItem SelectedMonth { get; set; }
        public ComboBoxItem SelectedStrike { get; set; }
        public ComboBoxItem SelectedSymbolType { get; set; }
        public PriceType SelectedPriceType { get; set; }
        /// <summary>
        /// The three lists start empty, not null, and are meant to be filled in place. Replacing a
        /// list raises no notification from this class.
        /// </summary>
        public ObservableCollection<ComboBoxItem> MonthList { get; set; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> StrikeList { get; set; } = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> SymbolTypeList { get; set; } = new ObservableCollection<ComboBoxItem>();
    }
}
