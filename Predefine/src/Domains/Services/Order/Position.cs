/*
 * Holds one account position's figures as decimal values, long twins and ready-made display
 * strings, merges later snapshots into it, copies it, and builds text keys from its fields. A
 * sender fills a Position, sets iUpdateType and the bRtUpdate and bGreeksUpdate flags, and passes
 * it to update on the stored instance. update always takes Key, iUpdateType and the transaction
 * time, and it replaces the detail rows unless both objects already share one list. bRtUpdate adds
 * the identity fields. The update kind then picks the group path, the risk-only path, or a fill
 * block and a Greeks block gated by the flags. clone builds a new instance that shares DetailData
 * with its source, and every TransactionTimeUTC assignment rebuilds the Time text through the
 * setter.
 */
using System;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace Puzzle.Predefine.Domains.Services.Order
{

    /// <summary>
    /// Holds one account's position, either in a single instance or in a multi-leg strategy whose
    /// second leg uses the 2-suffixed fields. Values arrive already computed, as numbers with
    /// ready-made display strings. This class only stores them, merges them by update kind, and
    /// copies them.
    /// </summary>
    public class Position : BindableBase, IPositionTemplate
    {

        /// <summary>
        /// Compared against PositionUpdateType values inside update to choose which field groups
        /// are merged.
        /// </summary>
        public int iUpdateType { get; set; }
        /// <summary>
        /// update copies this from every sender that is a Position, with no flag gating it, and the
        /// parameterless ToPositionKey returns it unchanged. Nothing here rebuilds it when
        /// Exchange, Symbol, BrokerID or AccountID change. It can therefore disagree with what the
        /// six-part ToPositionKey produces for the same row.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// BSType1 and BSType2 hold the per-leg sides for a multi-leg position. update copies all
        /// three only when bRtUpdate is set.
        /// </summary>
        public BSType BSType { get; set; }
        public BSType BSType1 { get; set; }
        public BSType BSType2 { get; set; }

        /// <summary>
        /// Second segment of the six-part position key. Like the other instrument fields, it is
        /// taken from a sender only when that sender has bRtUpdate set, so an update with the flag
        /// cleared never renames the instrument.
        /// </summary>
        public string Symbol { get; set; }
        /// <summary>
        /// Copied alongside Symbol in the identity block and in clone. Neither value is computed
        /// from the other here.
        /// </summary>
        public string TradeSymbol { get; set; }
        /// <summary>
        /// An enum copied only in the identity block. clone carries it across unchanged.
        /// </summary>
        public SymbolType SymbolType { get; set; }

        /// <summary>
        /// Feeds two fields. update and clone both write this value into ShowAccount and
        /// AccountName, so the account text a sender supplies lands in both.
        /// </summary>
        public string ShowAccount { get; set; }

        /// <summary>
        /// Product and ProductShowName travel as a pair in the identity block. The display name is
        /// never derived from Product here.
        /// </summary>
        public string Product { get; set; }

        public string ProductShowName { get; set; }

        /// <summary>
        /// Start of the account identity group. All of these are replaced only under bRtUpdate, so
        /// an update with the flag cleared keeps whatever login, broker and account an earlier
        /// update wrote.
        /// </summary>
        public string LoginID { get; set; }
        /// <summary>
        /// Used by all three key builders. It is the third segment of the position key, the second
        /// argument of the account key and the first segment of the channel key.
        /// </summary>
        public string BrokerID { get; set; }
        /// <summary>
        /// Fourth segment of the position key, third argument of the account key and second segment
        /// of the channel key. Editing it changes all three results but leaves the stored Key as it
        /// was.
        /// </summary>
        public string AccountID { get; set; }
        public string UserName { get; set; }
        public string BrokerName { get; set; }

        /// <summary>
        /// Never read from a sender. Both update and clone overwrite it with ShowAccount, so a
        /// value assigned here directly lasts only until the next identity update, and a clone
        /// never receives it.
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// SymbolA and SymbolB are plain strings copied in the identity block. Nothing here checks
        /// them against Symbol or against the leg fields.
        /// </summary>
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        /// <summary>
        /// Security, Month and CallPut describe the first leg and the 2-suffixed fields describe
        /// the second. update and clone move each pair together in the identity block.
        /// </summary>
        public string Security { get; set; }
        public string Security2 { get; set; }

        /// <summary>
        /// Stored as given, with no parsing or date check applied to the text.
        /// </summary>
        public string Month { get; set; }
        public string Month2 { get; set; }
        public string CallPut { get; set; }
        public string CallPut2 { get; set; }

        /// <summary>
        /// First segment of the position key and first argument of the account key, but not part of
        /// the channel key. Positions on different exchanges under one broker and account therefore
        /// share a channel key while their other two keys differ.
        /// </summary>
        public string Exchange { get; set; }

        /// <summary>
        /// Currency and CurrencyToClient are refreshed only in the fill block, not with identity. A
        /// sender that clears bRtUpdate and sends a kind other than Fill or TrfUpdate leaves both
        /// unchanged.
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// Copied in the fill block and in clone.
        /// </summary>
        public string HedgeFlag { get; set; }
        /// <summary>
        /// update copies this on no path, and clone's initializer leaves it out, so a clone starts
        /// with it null. Only a direct assignment sets it.
        /// </summary>
        public string HedgeFlag2 { get; set; }


        /// <summary>
        /// Display text for AveragePrice, taken only in the fill block together with its number.
        /// Group updates leave it alone.
        /// </summary>
        public string AveragePriceString { get; set; }

        public string OpenPriceString { get; set; }

        /// <summary>
        /// Unlike AveragePriceString, these two texts are also refreshed by group updates, together
        /// with LongAvgPrice and ShortAvgPrice.
        /// </summary>
        public string LongAvgPriceString { get; set; }
        public string ShortAvgPriceString { get; set; }

        /// <summary>
        /// The date-based text is written by three paths: group, risk-only and Greeks. The
        /// trade-based text is written only by the Greeks block, so after a risk-only update one
        /// can be newer than the other.
        /// </summary>
        public string FloatProfitByDateString { get; set; }
        public string FloatProfitByTradeString { get; set; }

        /// <summary>
        /// UsedMarginString is written in both the fill and the Greeks blocks. FrozenMarginString
        /// is written only in the fill block.
        /// </summary>
        public string UsedMarginString { get; set; }
        public string FrozenMarginString { get; set; }
        /// <summary>
        /// CommissionString follows the fill block, while EstCommissionString follows the flag-free
        /// tail of the else path. An estimate can therefore change on a Greeks-only update while
        /// the commission text stays put.
        /// </summary>
        public string CommissionString { get; set; }
        public string EstCommissionString { get; set; }
        public string CloseProfitByTradeString { get; set; }
        public string CloseProfitByDateString { get; set; }
        /// <summary>
        /// Written by group updates and by the Greeks block, never by a risk-only update.
        /// </summary>
        public string TodayProfitString { get; set; }

        /// <summary>
        /// Open-price texts, refreshed only in the fill block together with their decimal and long
        /// values.
        /// </summary>
        public string ShortOpenPriceString { get; set; }
        public string LongOpenPriceString { get; set; }
        /// <summary>
        /// Refreshed only by the Greeks block, together with MarketPrice and lMarketPrice.
        /// </summary>
        public string MarketPriceString { get; set; }
        /// <summary>
        /// These hold the text for TdBuyAvgPrice and TdSellAvgPrice. TodayBuyAvgPrice has its own
        /// text field further down.
        /// </summary>
        public string TdBuyAvgPriceString { get; set; }
        public string TdSellAvgPriceString { get; set; }
        /// <summary>
        /// These percent texts have no numeric field in this class. They are copied only in the
        /// Greeks block and in clone.
        /// </summary>
        public string FloatProfitByDatePercentString { get; set; }
        public string FloatProfitByTradePercentString { get; set; }
        /// <summary>
        /// A text-only field with no numeric twin. update copies it on every call that reaches the
        /// else path, whatever the flags say, and never on group or risk-only updates.
        /// </summary>
        public string PositionLeverageRatioString { get; set; }

        /// <summary>
        /// Numeric strikes held as long, with StrikeString and Strike2String beside them. All four
        /// are copied together under bRtUpdate, and the texts are never formatted from the numbers
        /// here.
        /// </summary>
        public long Strike { get; set; }
        public long Strike2 { get; set; }

        /// <summary>
        /// Copied only in the identity block. update does not consult it when copying second-leg
        /// fields; those are copied whenever bRtUpdate is set.
        /// </summary>
        public bool IsMultiLegs { get; set; }

        /// <summary>
        /// Copied on all three paths: group, risk-only and the fill block. On the else path with
        /// bRtUpdate cleared and a kind other than Fill or TrfUpdate, it keeps its old value.
        /// </summary>
        public int Quantity { get; set; }
        /// <summary>
        /// Sum and comb quantities come over in group updates and in the fill block, but not in
        /// risk-only updates.
        /// </summary>
        public int SumLongQty { get; set; }
        public int SumShortQty { get; set; }
        public int CombLongPosition { get; set; }
        public int CombShortPosition { get; set; }
        /// <summary>
        /// The today and yesterday splits are taken only in the fill block. Their sum is not
        /// checked against Quantity; each one is stored as sent.
        /// </summary>
        public int TodayLongQty { get; set; }
        public int TodayShortQty { get; set; }
        public int YdLongQty { get; set; }
        public int YdShortQty { get; set; }
        /// <summary>
        /// Taken only in the fill block.
        /// </summary>
        public int Covered { get; set; }

        /// <summary>
        /// Working quantities come only from the fill block.
        /// </summary>
        public int WorkingLong { get; set; }
        public int WorkingShort { get; set; }
        /// <summary>
        /// Volumes come only from the fill block. No running total is kept, so each update replaces
        /// the value rather than adding to it.
        /// </summary>
        public int OpenVolume { get; set; }
        public int CloseVolume { get; set; }

        /// <summary>
        /// TodayBuyQty and TodaySellQty are taken by group and fill updates, but TodayTotalQty only
        /// by the fill block. After a group update the total can therefore trail the new buy and
        /// sell figures, since it is never computed from them here.
        /// </summary>
        public int TodayBuyQty { get; set; }
        public int TodaySellQty { get; set; }
        public int TodayTotalQty { get; set; }
        /// <summary>
        /// NetQty and NetSide are stored as sent. Nothing here derives them from the long and short
        /// quantities.
        /// </summary>
        public int TodayNetQty { get; set; }
        public int NetQty { get; set; }
        public int NetSide { get; set; }

        /// <summary>
        /// Taken only in the fill block.
        /// </summary>
        public int TodayQty { get; set; }
        public int YQty { get; set; }

        /// <summary>
        /// The Yd Org quantities and the Td open and close quantities also come only from the fill
        /// block.
        /// </summary>
        public int YdOrgLongQty { get; set; }
        public int YdOrgShortQty { get; set; }
        public int YdOrgQty { get; set; }
        public int TdOpenQty { get; set; }
        public int TdCloseQty { get; set; }
        
        /// <summary>
        /// The overall counters are refreshed on every else-path update regardless of flags. Group
        /// and risk-only updates never change them.
        /// </summary>
        public int OrderNumbers { get; set; }
        public int DealNumbers { get; set; }
        public int DeleteNumbers { get; set; }

        public int OrderNumbersOpt { get; set; }
        public int DealNumbersOpt { get; set; }
        public int DeleteNumbersOpt { get; set; }

        public int OrderNumbersUnderly { get; set; }
        public int DealNumbersUnderly { get; set; }
        public int DeleteNumbersUnderly { get; set; }

        /// <summary>
        /// The amounts, their long twins and their texts come only from the fill block.
        /// </summary>
        public decimal OpenAmount { get; set; }
        public decimal CloseAmount { get; set; }
        /// <summary>
        /// Fields with an l prefix are long twins of the decimal field of the same name. Code here
        /// only stores and copies them and never derives one from the other.
        /// </summary>
        public long lOpenAmount { get; set; }
        public long lCloseAmount { get; set; }
        /// <summary>
        /// TodayBuyAvgPrice and TodaySellAvgPrice form a separate pair from TdBuyAvgPrice and
        /// TdSellAvgPrice further down. Both pairs are copied in the fill block, each with its own
        /// text, and nothing here keeps them equal.
        /// </summary>
        public decimal TodayBuyAvgPrice { get; set; }
        public decimal TodaySellAvgPrice { get; set; }
        public long lTodayBuyAvgPrice { get; set; }
        public long lTodaySellAvgPrice { get; set; }
        /// <summary>
        /// Realized profit figures are copied only in the Greeks block. A Greeks update refreshes
        /// them even when no fill arrived, and a fill update with bGreeksUpdate cleared leaves them
        /// unchanged.
        /// </summary>
        public decimal CloseProfitByTrade { get; set; }
        public long lCloseProfitByTrade { get; set; }
        public decimal CloseProfitByDate { get; set; }
        public long lCloseProfitByDate { get; set; }
        /// <summary>
        /// The only profit figure copied on all three paths (group, risk-only and Greeks), each
        /// time with its long twin and text.
        /// </summary>
        public decimal FloatProfitByDate { get; set; }
        public long lFloatProfitByDate { get; set; }
        /// <summary>
        /// Trade-based floating profit moves only with the Greeks block.
        /// </summary>
        public decimal FloatProfitByTrade { get; set; }
        public long lFloatProfitByTrade { get; set; }
        /// <summary>
        /// AveragePrice and OpenPrice come only from the fill block. LongAvgPrice and ShortAvgPrice
        /// also come from group updates, which leave their long twins unchanged.
        /// </summary>
        public decimal AveragePrice { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal LongAvgPrice { get; set; }
        public decimal ShortAvgPrice { get; set; }
        /// <summary>
        /// Long twins of the average and open prices, copied only in the fill block and in clone.
        /// </summary>
        public long lAveragePrice { get; set; }
        public long lOpenPrice { get; set; }
        public long lLongAvgPrice { get; set; }
        public long lShortAvgPrice { get; set; }
        /// <summary>
        /// Copied only in the Greeks block. It is not summed from the other profit fields here.
        /// </summary>
        public decimal TotalProfit { get; set; }
        public long lTotalProfit { get; set; }
        /// <summary>
        /// Realized commission comes from the fill block. The estimate in EstCommission comes from
        /// the flag-free tail of the else path.
        /// </summary>
        public decimal Commission { get; set; }
        public long lCommission { get; set; }

        public decimal EstCommission { get; set; }
        public long lEstCommission { get; set; }

        /// <summary>
        /// Copied by both the fill and the Greeks blocks. A Greeks-only update can therefore
        /// refresh the margin in use without touching frozen margin or pre-margin.
        /// </summary>
        public decimal UsedMargin { get; set; }
        public long lUsedMargin { get; set; }
        /// <summary>
        /// Frozen margin is taken only in the fill block.
        /// </summary>
        public decimal FrozenMargin { get; set; }
        public long lFrozenMargin { get; set; }
        /// <summary>
        /// Open prices per side, with their long twins, taken only in the fill block.
        /// </summary>
        public decimal LongOpenPrice { get; set; }
        public decimal ShortOpenPrice { get; set; }
        public long lLongOpenPrice { get; set; }
        public long lShortOpenPrice { get; set; }
        /// <summary>
        /// The latest market price, copied only by the Greeks block. A fill update does not refresh
        /// it unless bGreeksUpdate is also set.
        /// </summary>
        public decimal MarketPrice { get; set; }
        public long lMarketPrice { get; set; }
        /// <summary>
        /// No long twin. It is copied with its text in the fill block.
        /// </summary>
        public decimal TdBuyAvgPrice { get; set; }
        public decimal TdSellAvgPrice { get; set; }
        /// <summary>
        /// Frozen quantities are taken only in the fill block.
        /// </summary>
        public int LongFrozen { get; set; }
        public int ShortFrozen { get; set; }

        /// <summary>
        /// LockExecFrozen and LongAvailable are set on every else-path update. ShortAvailable is
        /// also set in the fill block, from the same source value.
        /// </summary>
        public int LockExecFrozen { get; set; }
        public int LongAvailable { get; set; }
        public int ShortAvailable { get; set; }

        /// <summary>
        /// PreMargin has no long twin, unlike UsedMargin and FrozenMargin.
        /// </summary>
        public decimal PreMargin { get; set; }
        /// <summary>
        /// Settlement prices and their texts are taken only in the fill block.
        /// </summary>
        public decimal SettlementPrice { get; set; }
        public decimal PrevSettlementPrice { get; set; }
        /// <summary>
        /// Frozen amounts per side, fill block only, with no long twins.
        /// </summary>
        public decimal LongFrozenAmount { get; set; }
        public decimal ShortFrozenAmount { get; set; }
        /// <summary>
        /// Long and short floating-profit splits, copied only in the Greeks block with their long
        /// twins and texts. They are not summed into FloatProfitByDate or FloatProfitByTrade here.
        /// </summary>
        public decimal LongFloatProfitByDate { get; set; }
        public long lLongFloatProfitByDate { get; set; }
        public decimal ShortFloatProfitByDate { get; set; }
        public long lShortFloatProfitByDate { get; set; }
        public decimal LongFloatProfitByTrade { get; set; }
        public long lLongFloatProfitByTrade { get; set; }
        public decimal ShortFloatProfitByTrade { get; set; }
        public long lShortFloatProfitByTrade { get; set; }
        /// <summary>
        /// Taken by group updates and by the Greeks block, each time with its long twin.
        /// </summary>
        public decimal TodayProfit { get; set; }
        public long lTodayProfit { get; set; }
        /// <summary>
        /// Cost figures, taken only in the fill block.
        /// </summary>
        public decimal OpenCost { get; set; }
        public long lOpenCost { get; set; }
        public decimal PositionCost { get; set; }
        public long lPositionCost { get; set; }
        /// <summary>
        /// Taken only in the fill block, together with TodayNetAvgPriceString.
        /// </summary>
        public decimal TodayNetAvgPrice { get; set; }
        public long lTodayNetAvgPrice { get; set; }
        /// <summary>
        /// PnL and TdBSPnL are taken by group and Greeks updates. The buy, sell and yesterday
        /// splits below are taken only by the Greeks block.
        /// </summary>
        public decimal PnL { get; set; }
        public decimal TdBSPnL { get; set; }
        public decimal TdBuyPnL { get; set; }
        public decimal TdSellPnL { get; set; }
        public decimal YdOrgPnL { get; set; }
        public decimal YdOrgLongPnL { get; set; }
        public decimal YdOrgShortPnL { get; set; }

        /// <summary>
        /// SpreadType and its text are identity fields, copied under bRtUpdate.
        /// </summary>
        public string SpreadType { get; set; }
        public string SpreadTypeString { get; set; }
        /// <summary>
        /// Copied with Currency in the fill block, not with identity.
        /// </summary>
        public string CurrencyToClient { get; set; }

        /// <summary>
        /// Text copied together with the BSType enums under bRtUpdate. Neither is derived from the
        /// other.
        /// </summary>
        public string BuySell { get; set; }

        public string StrikeString { get; set; }
        public string Strike2String { get; set; }
        /// <summary>
        /// These texts move with their numbers in the fill block, with some exceptions.
        /// TotalProfitString, the long and short floating-profit texts and the P&amp;L texts come
        /// from the Greeks block, and PnLString and TdBSPnLString also come from group updates.
        /// </summary>
        public string PreMarginString { get; set; }
        public string SettlementPriceString { get; set; }
        public string PrevSettlementPriceString { get; set; }
        public string LongFrozenAmountString { get; set; }
        public string ShortFrozenAmountString { get; set; }
        public string TodayBuyAvgPriceString { get; set; }
        public string TodaySellAvgPriceString { get; set; }
        public string TodayNetAvgPriceString { get; set; }
        public string OpenCostString { get; set; }
        public string PositionCostString { get; set; }
        public string TotalProfitString { get; set; }
        public string LongFloatProfitByDateString { get; set; }
        public string ShortFloatProfitByDateString { get; set; }
        public string LongFloatProfitByTradeString { get; set; }
        public string ShortFloatProfitByTradeString { get; set; }
        public string OpenAmountString { get; set; }
        public string CloseAmountString { get; set; }
        public string PnLString { get; set; }
        public string TdBSPnLString { get; set; }
        public string TdBuyPnLString { get; set; }
        public string TdSellPnLString { get; set; }
        public string YdOrgPnLString { get; set; }
        public string YdOrgLongPnLString { get; set; }
        public string YdOrgShortPnLString { get; set; }

        /// <summary>
        /// PosDelta and PosGamma, with their long twins, are copied on all three paths. The Td and
        /// Yd splits come only from risk-only and Greeks updates.
        /// </summary>
        public decimal PosDelta { get; set; }
        public long lPosDelta { get; set; }
        public decimal TdPosDelta { get; set; }
        public decimal YdPosDelta { get; set; }
        public decimal PosGamma { get; set; }
        public long lPosGamma { get; set; }
        /// <summary>
        /// DDelta, DSkewDelta, DGamma, DVega, DTheta and DRho are the Greeks group updates copy,
        /// along with PosDelta and PosGamma. Every other Greek decimal here moves only with
        /// risk-only or Greeks updates.
        /// </summary>
        public decimal DDelta { get; set; }
        public decimal TdDDelta { get; set; }
        public decimal YdDDelta { get; set; }
        public decimal DSkewDelta { get; set; }
        public decimal DGamma { get; set; }
        public decimal DLongGamma { get; set; }
        public decimal DShortGamma { get; set; }
        public decimal TdDGamma { get; set; }
        public decimal YdDGamma { get; set; }
        /// <summary>
        /// Group updates do not take the percent gammas.
        /// </summary>
        public decimal PctDGamma { get; set; }
        public decimal PctTdDGamma { get; set; }
        public decimal PctYdDGamma { get; set; }
        public decimal DVega { get; set; }
        public decimal TdDVega { get; set; }
        public decimal YdDVega { get; set; }
        public decimal DTheta { get; set; }
        public decimal DLongTheta { get; set; }
        public decimal DShortTheta { get; set; }
        public decimal TdDTheta { get; set; }
        public decimal YdDTheta { get; set; }
        public decimal DRho { get; set; }
        public decimal TdDRho { get; set; }
        public decimal YdDRho { get; set; }
        /// <summary>
        /// Group updates leave the time values untouched, even though they copy the matching Ori_
        /// values.
        /// </summary>
        public decimal TimeValue { get; set; }
        public decimal LongTimeValue { get; set; }
        public decimal ShortTimeValue { get; set; }
        public decimal TdTimeValue { get; set; }
        public decimal YdTimeValue { get; set; }
        /// <summary>
        /// Theoretical P&amp;L and its splits are copied by risk-only and Greeks updates only.
        /// </summary>
        public decimal TheoPnL { get; set; }
        public decimal TdBSTheoPnL { get; set; }
        public decimal TdBuyTheoPnL { get; set; }
        public decimal TdSellTheoPnL { get; set; }
        public decimal YdTheoPnL { get; set; }
        public decimal YdLongTheoPnL { get; set; }
        public decimal YdShortTheoPnL { get; set; }
        /// <summary>
        /// Texts for the Greeks above. Each path copies exactly the texts for the Greek decimals it
        /// copies, so a number and its text are refreshed by the same updates.
        /// </summary>
        public string PosDeltaString { get; set; }
        public string TdPosDeltaString { get; set; }
        public string YdPosDeltaString { get; set; }
        public string PosGammaString { get; set; }
        public string DDeltaString { get; set; }
        public string TdDDeltaString { get; set; }
        public string YdDDeltaString { get; set; }
        public string DSkewDeltaString { get; set; }
        public string DGammaString { get; set; }
        public string DLongGammaString { get; set; }
        public string DShortGammaString { get; set; }
        public string TdDGammaString { get; set; }
        public string YdDGammaString { get; set; }
        public string PctDGammaString { get; set; }
        public string PctTdDGammaString { get; set; }
        public string PctYdDGammaString { get; set; }
        public string DVegaString { get; set; }
        public string TdDVegaString { get; set; }
        public string YdDVegaString { get; set; }
        public string DThetaString { get; set; }
        public string DLongThetaString { get; set; }
        public string DShortThetaString { get; set; }
        public string TdDThetaString { get; set; }
        public string YdDThetaString { get; set; }
        public string DRhoString { get; set; }
        public string TdDRhoString { get; set; }
        public string YdDRhoString { get; set; }
        public string TimeValueString { get; set; }
        public string LongTimeValueString { get; set; }
        public string ShortTimeValueString { get; set; }
        public string TdTimeValueString { get; set; }
        public string YdTimeValueString { get; set; }
        public string TheoPnLString { get; set; }
        public string TdBSTheoPnLString { get; set; }
        public string TdBuyTheoPnLString { get; set; }
        public string TdSellTheoPnLString { get; set; }
        public string YdTheoPnLString { get; set; }
        public string YdLongTheoPnLString { get; set; }
        public string YdShortTheoPnLString { get; set; }
        /// <summary>
        /// Higher-order Greeks come over in risk-only and Greeks updates. Group updates take only
        /// their Ori_ values.
        /// </summary>
        public decimal DCharm { get; set; }
        public decimal DVanna { get; set; }
        public decimal PctDVanna { get; set; }
        public decimal DVomma { get; set; }
        public decimal DSpeed { get; set; }
        public decimal DZomma { get; set; }
        public string DCharmString { get; set; }
        public string DVannaString { get; set; }
        public string PctDVannaString { get; set; }
        public string DVommaString { get; set; }
        public string DSpeedString { get; set; }
        public string DZommaString { get; set; }

        /// <summary>
        /// Copied only in the fill block and by clone.
        /// </summary>
        public string Underlying { get; set; }

        /// <summary>
        /// The setters are protected, so only this class or a subclass can change these flags.
        /// update and clone never copy them.
        /// </summary>
        public bool IsSim { get; protected set; }
        public bool IsSpread { get; protected set; }

        /// <summary>
        /// Option-combination fields are taken by group updates and by the fill block, not by
        /// risk-only or Greeks-only updates.
        /// </summary>
        public string OptCombID { get; set; }
        public string OptCombCode { get; set; }
        public string OptCombCodeString { get; set; }
        public int OptCombEnableAmount { get; set; }

        /// <summary>
        /// Split margin, with its long twin and text, is taken only in the fill block.
        /// </summary>
        public decimal SplitMargin { get; set; }
        public long lSplitMargin { get; set; }
        public string SplitMarginString { get; set; }
        /// <summary>
        /// Self-close volumes move together with the option-combination fields.
        /// </summary>
        public int LongSelfCloseVolume { get; set; }
        public int ShortSelfCloseVolume { get; set; }
        /// <summary>
        /// TheoMktVal and EndTheoMktVal, with their texts, come from risk-only and Greeks updates
        /// but not from group updates.
        /// </summary>
        public decimal TheoMktVal { get; set; }
        public long lTheoMktVal { get; set; }
        public string TheoMktValString { get; set; }
        public decimal EndTheoMktVal { get; set; }
        public string EndTheoMktValString { get; set; }
        /// <summary>
        /// These three behave the other way round from the pair above. They come from group and
        /// Greeks updates but not from risk-only updates.
        /// </summary>
        public decimal EndTheoryByTrade { get; set; }
        public string EndTheoryByTradeString { get; set; }
        public decimal TheoPnLByTrade { get; set; }
        public string TheoPnLByTradeString { get; set; }
        public decimal Theory { get; set; }
        public string TheoryString { get; set; }
        /// <summary>
        /// Starts as an empty collection, so DetailData is non-null on a freshly built Position.
        /// </summary>
        private ObservableCollection<Position> _detailData=new ObservableCollection<Position>();

        /// <summary>
        /// update expects a non-null collection on both sides whenever the two differ. A null here
        /// makes Clear throw NullReferenceException. A null on the sender lets Clear run first and
        /// then throws in the loop, so this instance is left with no rows.
        /// </summary>
        public ObservableCollection<Position> DetailData
        {
            get => _detailData;
            // SetProperty raises PropertyChanged only when the new reference differs from the
            // current one. Replacing the list with itself notifies nobody.
            set=>SetProperty(ref _detailData,value);
        }
        /// <summary>
        /// Four placeholders. Callers must pass four arguments, or string.Format throws
        /// FormatException.
        /// </summary>
        public static string KeyFormat
        {
            // For example, string.Format(KeyFormat, "X", "S", "B", "A") gives "X-S-B-A". Arguments
            // beyond the fourth are ignored.
            get { return "{0}-{1}-{2}-{3}"; }
        }
        /// <summary>
        /// Same as KeyFormat with a fifth slot. Passing only four arguments throws FormatException.
        /// </summary>
        public static string KeyFormat2
        {
            // For example, string.Format(KeyFormat2, "X", "S", "B", "A", "E") gives "X-S-B-A-E".
            get { return "{0}-{1}-{2}-{3}-{4}"; }
        }

        /// <summary>
        /// Builds a key from six parts in a fixed order. For Exchange "X", Symbol "S", BrokerID
        /// "B", AccountID "A", the result is "X-S-B-A-" followed by the enum names of bsType and
        /// openClose, joined by dashes. A null part becomes an empty segment, so two dashes end up
        /// side by side. The parts are not escaped, so a dash inside any of them makes different
        /// positions able to produce the same text.
        /// </summary>
        public string ToPositionKey(BSType bsType, OpenCloseType openClose)
        {
            // The two enum arguments are formatted as their member names. A value with no defined
            // member prints as its number instead.
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}",Exchange,Symbol,BrokerID,AccountID,bsType,openClose);
        }
        /// <summary>
        /// Uses the shared account-key format with three arguments in the order exchange, broker,
        /// account. The format must take exactly those three slots.
        /// </summary>
        public string ToAccountKey()
        {
            // A null field prints as an empty segment. A slot above {2} in the shared format
            // throws FormatException.
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, AccountID);
        }
        /// <summary>
        /// Broker and account only, for example "B1-A1", so every exchange and symbol under one
        /// account shares a single channel key.
        /// </summary>
        public string ToChannelKey()
        {
            // With BrokerID null and AccountID "A1", the result is "-A1".
            return string.Format("{0}-{1}",BrokerID, AccountID);
        }
        /// <summary>
        /// Returns the stored Key as-is, not a key built from the current fields. It can differ
        /// from the six-part overload's result and from the KeyFormat patterns.
        /// </summary>
        public string ToPositionKey()
        {
            // Returns null when Key was never assigned and no update has copied one in.
            return Key;
        }

        #region History_Data
        /// <summary>
        /// A public backing field. Writing it directly skips the property setter, so Time is not
        /// refreshed and no change is raised.
        /// </summary>
        public DateTime _transactionTimeUTC;
        /// <summary>
        /// Starts null, so a new Position shows no Time until TransactionTimeUTC is assigned. clone
        /// always assigns it, so a clone of a position whose time was never set shows midnight in
        /// the HH:mm:ss pattern.
        /// </summary>
        private string _Time;

        /// <summary>
        /// Each set stores the value, raises PropertyChanged, then rebuilds Time from it as 24-hour
        /// "HH:mm:ss" with no date part. The time separator in that custom format comes from the
        /// current culture. Time is written even when the value did not change; SetProperty then
        /// skips the notification for it.
        /// </summary>
        public DateTime TransactionTimeUTC
        {
            get => _transactionTimeUTC;
            set {
                // SetProperty compares through DateTime equality, which looks at ticks and ignores
                // Kind. A value that differs only in Kind is treated as unchanged and is not
                // stored.
                SetProperty(ref _transactionTimeUTC, value);
                // The value is formatted as it is, with no time zone conversion. A stored
                // 13:05:09.750 becomes "13:05:09", and the fraction is dropped.
                Time = TransactionTimeUTC.ToString("HH:mm:ss");
            }
        }
        /// <summary>
        /// Derived text, rewritten by every TransactionTimeUTC set. A value written here directly
        /// lasts only until the next time change.
        /// </summary>
        public string Time
        {
            get => _Time;
            set => SetProperty(ref _Time, value);
        }
        /// <summary>
        /// A public field set from fill-type updates and copied by clone. It has no change
        /// notification.
        /// </summary>
        public int OpenDateUTC;




        #endregion

        /// <summary>
        /// Merges an incoming update into this instance. The update kind and two flags decide which
        /// fields are taken. The argument must be a Position; any other IPositionTemplate is
        /// ignored and this instance is left untouched. Most properties are plain auto-properties,
        /// so copying them raises no PropertyChanged. Only TransactionTimeUTC, Time and DetailData
        /// notify bound views.
        /// </summary>
        public void update(IPositionTemplate position)
        {
           
         
            // The pattern match also rejects null, so a null argument is silently a no-op.
            if(position is Position p)
            {
                // Key and iUpdateType are copied for every update kind, before any branching. The
                // later checks read p.iUpdateType, not this one, so the order here does not change
                // the outcome.
                Key=p.Key;
                iUpdateType=p.iUpdateType;

                // Identity fields such as account, instrument, legs and strikes come over only
                // when bRtUpdate is set. With the flag cleared, they keep whatever an earlier
                // update wrote, even if the sender carries other values.
                if (p.bRtUpdate)
                {

                    LoginID=p.LoginID;
                    UserName=p.UserName;
                    BrokerID=p.BrokerID;
                    BrokerName=p.BrokerName;
                    AccountID=p.AccountID;
                    // AccountName takes the sender's ShowAccount, not its AccountName, so both end
                    // up holding the same text. clone follows the same rule.
                    AccountName = p.ShowAccount;
                    ShowAccount=p.ShowAccount;
                    SymbolType=p.SymbolType;
                    Symbol=p.Symbol;
                    TradeSymbol=p.TradeSymbol;
                    Product=p.Product;
                    ProductShowName=p.ProductShowName;
                    SymbolA=p.SymbolA;
                    SymbolB=p.SymbolB;
                    SpreadType=p.SpreadType;
                    Exchange=p.Exchange;
                    Security=p.Security;
                    Security2=p.Security2;
                    Month=p.Month;
                    Month2=p.Month2;
                    CallPut=p.CallPut;
                    CallPut2=p.CallPut2;
                    // The numeric strikes and their texts come from the same sender in this one
                    // block.
                    Strike=p.Strike;
                    Strike2=p.Strike2;
                    IsMultiLegs=p.IsMultiLegs;
                    BSType=p.BSType;
                    BSType1=p.BSType1;
                    BSType2=p.BSType2;

                    BuySell=p.BuySell;
                    StrikeString = p.StrikeString;
                    Strike2String = p.Strike2String;
                    SpreadTypeString = p.SpreadTypeString;
                
                }

                // Copied for every kind. The setter also rewrites Time, so the displayed time
                // always follows the latest update, even a partial one.
                TransactionTimeUTC=p.TransactionTimeUTC;



                // Group updates carry only the aggregated set: quantities, summary P&L, top-level
                // Greeks with their Ori_ values, and the option-combination and theoretical-value
                // fields. Margins, commissions, order counts, the Td/Yd Greek splits and the
                // bRtUpdate/bGreeksUpdate gating below are not applied on this path. Those fields
                // keep their earlier values.
                if (p.iUpdateType == (int)PositionUpdateType.GroupUpdate)
        {
                    // Group updates set Quantity and the sum and comb figures but not the today
                    // and yesterday splits, which keep their values until a fill-type update
                    // arrives.
                    Quantity=p.Quantity;
                    SumLongQty=p.SumLongQty;
                    SumShortQty=p.SumShortQty;
                    CombLongPosition=p.CombLongPosition;
                    CombShortPosition=p.CombShortPosition;
                    // TodayTotalQty is not taken on this path.
                    TodayBuyQty=p.TodayBuyQty;
                    TodaySellQty=p.TodaySellQty;
                    // Decimal values and their display strings are copied as separate fields. The
                    // strings are never rebuilt from the numbers here, so a sender must fill both,
                    // or the grid shows a stale text beside a fresh number.
                    PnL=p.PnL;
                    // TdBuyPnL, TdSellPnL and the yesterday P&L splits are not taken on this path.
                    TdBSPnL=p.TdBSPnL;
                    FloatProfitByDate=p.FloatProfitByDate;
                    // The long twin of each decimal is copied together with it. Keep every such
                    // pair moving together when adding a field, or the two views of the same value
                    // drift apart.
                    lFloatProfitByDate=p.lFloatProfitByDate;
                    // lLongAvgPrice and lShortAvgPrice are not copied here, so after a group
                    // update the long twins still hold the values from the last fill block.
                    LongAvgPrice=p.LongAvgPrice;
                    ShortAvgPrice=p.ShortAvgPrice;

                    PnLString=p.PnLString;
                    TdBSPnLString=p.TdBSPnLString;
                    FloatProfitByDateString=p.FloatProfitByDateString;
                    LongAvgPriceString=p.LongAvgPriceString;
                    ShortAvgPriceString=p.ShortAvgPriceString;

                    // TodayProfit is taken here, but TotalProfit is not.
                    TodayProfit=p.TodayProfit;
                    lTodayProfit=p.lTodayProfit;
                    TodayProfitString=p.TodayProfitString;

                
                    // The Td and Yd splits of delta and gamma are not copied on this path.
                    PosDelta=p.PosDelta;
                    lPosDelta=p.lPosDelta;
                    PosGamma=p.PosGamma;
                    lPosGamma=p.lPosGamma;
                    DDelta=p.DDelta;
                    DSkewDelta=p.DSkewDelta;
                    DGamma=p.DGamma;
                    DVega=p.DVega;
                    DTheta=p.DTheta;
                    DRho=p.DRho;

                    PosDeltaString=p.PosDeltaString;
                    PosGammaString=p.PosGammaString;
                    DDeltaString=p.DDeltaString;
                    DSkewDeltaString=p.DSkewDeltaString;
                    DGammaString=p.DGammaString;
                    DVegaString=p.DVegaString;
                    DThetaString=p.DThetaString;
                    DRhoString=p.DRhoString;
                    // Group updates take the full set of Ori_ values, even for Greeks whose
                    // decimal form (Td/Yd splits, long/short gamma and theta, time value) is not
                    // copied on this path.
                    Ori_DDelta=p.Ori_DDelta;
                    Ori_TdDDelta=p.Ori_TdDDelta;
                    Ori_YdDDelta=p.Ori_YdDDelta;
                    Ori_DSkewDelta=p.Ori_DSkewDelta;
                    Ori_DGamma=p.Ori_DGamma;
                    Ori_DLongGamma=p.Ori_DLongGamma;
                    Ori_DShortGamma=p.Ori_DShortGamma;
                    Ori_TdDGamma=p.Ori_TdDGamma;
                    Ori_YdDGamma=p.Ori_YdDGamma;
                    Ori_PctDGamma=p.Ori_PctDGamma;
                    Ori_PctTdDGamma=p.Ori_PctTdDGamma;
                    Ori_PctYdDGamma=p.Ori_PctYdDGamma;
                    Ori_DVega=p.Ori_DVega;
                    Ori_TdDVega=p.Ori_TdDVega;
                    Ori_YdDVega=p.Ori_YdDVega;
                    Ori_DTheta=p.Ori_DTheta;
                    Ori_DLongTheta=p.Ori_DLongTheta;
                    Ori_DShortTheta=p.Ori_DShortTheta;
                    Ori_TdDTheta=p.Ori_TdDTheta;
                    Ori_YdDTheta=p.Ori_YdDTheta;
                    Ori_DRho=p.Ori_DRho;
                    Ori_TdDRho=p.Ori_TdDRho;
                    Ori_YdDRho=p.Ori_YdDRho;
                    Ori_TimeValue=p.Ori_TimeValue;
                    Ori_LongTimeValue=p.Ori_LongTimeValue;
                    Ori_ShortTimeValue=p.Ori_ShortTimeValue;
                    Ori_TdTimeValue=p.Ori_TdTimeValue;
                    Ori_YdTimeValue=p.Ori_YdTimeValue;
                    Ori_DCharm=p.Ori_DCharm;
                    Ori_DVanna=p.Ori_DVanna;
                    Ori_PctDVanna=p.Ori_PctDVanna;
                    Ori_DVomma=p.Ori_DVomma;
                    Ori_DSpeed=p.Ori_DSpeed;
                    Ori_DZomma=p.Ori_DZomma;

                    // The same option-combination and self-close fields are also taken by the fill
                    // block.
                    OptCombID=p.OptCombID;
                    OptCombCode=p.OptCombCode;
                    OptCombCodeString=p.OptCombCodeString;
                    OptCombEnableAmount=p.OptCombEnableAmount;
                    LongSelfCloseVolume=p.LongSelfCloseVolume;
                    ShortSelfCloseVolume=p.ShortSelfCloseVolume;

     
                    // Trade-based theoretical values. TheoMktVal and EndTheoMktVal are not copied
                    // on this path.
                    EndTheoryByTrade=p.EndTheoryByTrade;
                    TheoPnLByTrade=p.TheoPnLByTrade;
                    Theory=p.Theory;



                    EndTheoryByTradeString = p.EndTheoryByTradeString;
                    TheoPnLByTradeString = p.TheoPnLByTradeString;
                    TheoryString = p.TheoryString;
              
                }
                else if (p.iUpdateType == (int)PositionUpdateType.TBPnlUpdate)
                {
                    // Among the quantity fields, a risk-only update changes only Quantity. The
                    // sum, comb, today and yesterday quantities keep their values.
                    Quantity=p.Quantity;
                    // From here through YdShortTheoPnL the list matches the Greek decimals the
                    // Greeks block copies. For the same sender, either path leaves these fields in
                    // the same state.
                    PosDelta=p.PosDelta;
                    lPosDelta=p.lPosDelta;
                    TdPosDelta=p.TdPosDelta;
                    YdPosDelta=p.YdPosDelta;
                    PosGamma=p.PosGamma;
                    lPosGamma=p.lPosGamma;
                    DDelta=p.DDelta;
                    TdDDelta=p.TdDDelta;
                    YdDDelta=p.YdDDelta;
                    DSkewDelta=p.DSkewDelta;
                    DGamma=p.DGamma;
                    DLongGamma=p.DLongGamma;
                    DShortGamma=p.DShortGamma;
                    TdDGamma=p.TdDGamma;
                    YdDGamma=p.YdDGamma;
                    PctDGamma=p.PctDGamma;
                    PctTdDGamma=p.PctTdDGamma;
                    PctYdDGamma=p.PctYdDGamma;
                    DVega=p.DVega;
                    TdDVega=p.TdDVega;
                    YdDVega=p.YdDVega;
                    DTheta=p.DTheta;
                    DLongTheta=p.DLongTheta;
                    DShortTheta=p.DShortTheta;
                    TdDTheta=p.TdDTheta;
                    YdDTheta=p.YdDTheta;
                    DRho=p.DRho;
                    TdDRho=p.TdDRho;
                    YdDRho=p.YdDRho;
                    TimeValue=p.TimeValue;
                    LongTimeValue=p.LongTimeValue;
                    ShortTimeValue=p.ShortTimeValue;
                    TdTimeValue=p.TdTimeValue;
                    YdTimeValue=p.YdTimeValue;
                    TheoPnL=p.TheoPnL;
                    TdBSTheoPnL=p.TdBSTheoPnL;
                    TdBuyTheoPnL=p.TdBuyTheoPnL;
                    TdSellTheoPnL=p.TdSellTheoPnL;
                    YdTheoPnL=p.YdTheoPnL;
                    YdLongTheoPnL=p.YdLongTheoPnL;
                    YdShortTheoPnL=p.YdShortTheoPnL;
                    // EndTheoryByTrade, TheoPnLByTrade and Theory are not copied on this path,
                    // unlike the theoretical market values here.
                    TheoMktVal=p.TheoMktVal;
                    lTheoMktVal=p.lTheoMktVal;
                    EndTheoMktVal=p.EndTheoMktVal;

                    // Only these six Ori_ values travel with a risk-only update. Adding a new Ori_
                    // field means deciding whether it belongs here too.
                    Ori_DCharm=p.Ori_DCharm;
                    Ori_DVanna=p.Ori_DVanna;
                    Ori_PctDVanna=p.Ori_PctDVanna;
                    Ori_DVomma=p.Ori_DVomma;
                    Ori_DSpeed=p.Ori_DSpeed;
                    Ori_DZomma=p.Ori_DZomma;

                    // The higher-order Greeks arrive together with their six Ori_ values just
                    // above.
                    DCharm=p.DCharm;
                    DVanna=p.DVanna;
                    PctDVanna=p.PctDVanna;
                    DVomma=p.DVomma;
                    DSpeed=p.DSpeed;
                    DZomma=p.DZomma;

                    PosDeltaString=p.PosDeltaString;
                    TdPosDeltaString=p.TdPosDeltaString;
                    YdPosDeltaString=p.YdPosDeltaString;
                    PosGammaString=p.PosGammaString;
                    DDeltaString=p.DDeltaString;
                    TdDDeltaString=p.TdDDeltaString;
                    YdDDeltaString=p.YdDDeltaString;
                    DSkewDeltaString=p.DSkewDeltaString;
                    DGammaString=p.DGammaString;
                    DLongGammaString=p.DLongGammaString;
                    DShortGammaString=p.DShortGammaString;
                    TdDGammaString=p.TdDGammaString;
                    YdDGammaString=p.YdDGammaString;
                    PctDGammaString=p.PctDGammaString;
                    PctTdDGammaString=p.PctTdDGammaString;
                    PctYdDGammaString=p.PctYdDGammaString;
                    DVegaString=p.DVegaString;
                    TdDVegaString=p.TdDVegaString;
                    YdDVegaString=p.YdDVegaString;
                    DThetaString=p.DThetaString;
                    DLongThetaString=p.DLongThetaString;
                    DShortThetaString=p.DShortThetaString;
                    TdDThetaString=p.TdDThetaString;
                    YdDThetaString=p.YdDThetaString;
                    DRhoString=p.DRhoString;
                    TdDRhoString=p.TdDRhoString;
                    YdDRhoString=p.YdDRhoString;
                    TimeValueString=p.TimeValueString;
                    LongTimeValueString=p.LongTimeValueString;
                    ShortTimeValueString=p.ShortTimeValueString;
                    TdTimeValueString=p.TdTimeValueString;
                    YdTimeValueString=p.YdTimeValueString;
                    TheoPnLString=p.TheoPnLString;
                    TdBSTheoPnLString=p.TdBSTheoPnLString;
                    TdBuyTheoPnLString=p.TdBuyTheoPnLString;
                    TdSellTheoPnLString=p.TdSellTheoPnLString;
                    YdTheoPnLString=p.YdTheoPnLString;
                    YdLongTheoPnLString=p.YdLongTheoPnLString;
                    YdShortTheoPnLString=p.YdShortTheoPnLString;
                    TheoMktValString=p.TheoMktValString;
                    EndTheoMktValString=p.EndTheoMktValString;

                    DCharmString=p.DCharmString;
                    DVannaString=p.DVannaString;
                    PctDVannaString=p.PctDVannaString;
                    DVommaString=p.DVommaString;
                    DSpeedString=p.DSpeedString;
                    DZommaString=p.DZommaString;

                    // Date-based floating profit is the one profit figure that rides along with a
                    // risk-only update. Trade-based floating profit and realized profit wait for a
                    // full update.
                    FloatProfitByDate=p.FloatProfitByDate;
                    lFloatProfitByDate=p.lFloatProfitByDate;
                    FloatProfitByDateString=p.FloatProfitByDateString;

              
                }
                else
                {
                    // Position, price, margin and cost fields are refreshed for a fill or transfer
                    // update, or whenever bRtUpdate is set. Since bRtUpdate defaults to true, any
                    // other kind from a sender that leaves the flag alone also lands here.
                    if (p.bRtUpdate || p.iUpdateType == (int)PositionUpdateType.Fill || p.iUpdateType == (int)PositionUpdateType.TrfUpdate)
                    {
                        // OpenDateUTC is a public field, not a property, so assigning it raises no
                        // change notification.
                        OpenDateUTC=p.OpenDateUTC;
                        OpenVolume=p.OpenVolume;
                        CloseVolume=p.CloseVolume;
                        // Amounts and their long twins are copied side by side, so each pair
                        // changes together.
                        OpenAmount=p.OpenAmount;
                        CloseAmount=p.CloseAmount;
                        lOpenAmount=p.lOpenAmount;
                        lCloseAmount=p.lCloseAmount;
                        Commission=p.Commission;
                        lCommission=p.lCommission;
                        // UsedMargin is copied here and again in the bGreeksUpdate block below.
                        // Both copies read the same source, so the final value is the same
                        // whichever block runs.
                        UsedMargin=p.UsedMargin;
                        lUsedMargin=p.lUsedMargin;
                        PreMargin=p.PreMargin;
                        FrozenMargin=p.FrozenMargin;
                        lFrozenMargin=p.lFrozenMargin;
                        // Split margin is copied only here.
                        SplitMargin=p.SplitMargin;
                        lSplitMargin=p.lSplitMargin;
                        SettlementPrice=p.SettlementPrice;
                        PrevSettlementPrice=p.PrevSettlementPrice;
                        LongFrozenAmount=p.LongFrozenAmount;
                        ShortFrozenAmount=p.ShortFrozenAmount;

                        OpenAmountString=p.OpenAmountString;
                        CloseAmountString=p.CloseAmountString;
                        CommissionString=p.CommissionString;
                        UsedMarginString=p.UsedMarginString;
                        PreMarginString=p.PreMarginString;
                        FrozenMarginString=p.FrozenMarginString;
                        SplitMarginString=p.SplitMarginString;

                        SettlementPriceString=p.SettlementPriceString;
                        PrevSettlementPriceString=p.PrevSettlementPriceString;
                        LongFrozenAmountString=p.LongFrozenAmountString;
                        ShortFrozenAmountString=p.ShortFrozenAmountString;
                        // The currency fields sit in this block rather than in the identity block,
                        // so they change with fill-type updates.
                        CurrencyToClient=p.CurrencyToClient;
                        Currency=p.Currency;
                        // Only the first hedge flag is copied. HedgeFlag2 is never taken from the
                        // sender by update.
                        HedgeFlag=p.HedgeFlag;
                        // Quantity is copied here as well as on the group and risk-only paths.
                        Quantity=p.Quantity;
                        Covered=p.Covered;
                        SumLongQty=p.SumLongQty;
                        SumShortQty=p.SumShortQty;
                        CombLongPosition=p.CombLongPosition;
                        CombShortPosition=p.CombShortPosition;

                        // The today and yesterday splits are refreshed only here.
                        TodayLongQty=p.TodayLongQty;
                        TodayShortQty=p.TodayShortQty;
                        YdLongQty=p.YdLongQty;
                        YdShortQty=p.YdShortQty;
                        WorkingLong=p.WorkingLong;
                        WorkingShort=p.WorkingShort;


                        // TodayTotalQty is copied only here. Group updates take the buy and sell
                        // figures without it.
                        TodayBuyQty=p.TodayBuyQty;
                        TodaySellQty=p.TodaySellQty;
                        TodayTotalQty=p.TodayTotalQty;

                        LongFrozen=p.LongFrozen;
                        ShortFrozen=p.ShortFrozen;
                        // ShortAvailable is also copied unconditionally after the flag blocks. The
                        // later copy reads the same source, so running this block changes nothing
                        // for this field. LongAvailable is taken only in the unconditional part.
                        ShortAvailable=p.ShortAvailable;
                        TodayNetQty=p.TodayNetQty;
                        NetQty=p.NetQty;
                        NetSide=p.NetSide;

                        TodayQty=p.TodayQty;
                        YQty=p.YQty;

                        TdOpenQty=p.TdOpenQty;
                        TdCloseQty=p.TdCloseQty;
                        YdOrgLongQty=p.YdOrgLongQty;
                        YdOrgShortQty=p.YdOrgShortQty;
                        YdOrgQty=p.YdOrgQty;



                        // Decimal prices come first, then the long twins, then the texts. All
                        // three forms of each price are replaced within this one block.
                        AveragePrice=p.AveragePrice;
                        OpenPrice=p.OpenPrice;
                        LongAvgPrice=p.LongAvgPrice;
                        ShortAvgPrice=p.ShortAvgPrice;
                        LongOpenPrice=p.LongOpenPrice;
                        ShortOpenPrice=p.ShortOpenPrice;
                        TodayBuyAvgPrice=p.TodayBuyAvgPrice;
                        TodaySellAvgPrice=p.TodaySellAvgPrice;
                        TodayNetAvgPrice=p.TodayNetAvgPrice;

                        lAveragePrice=p.lAveragePrice;
                        lOpenPrice=p.lOpenPrice;
                        lLongAvgPrice=p.lLongAvgPrice;
                        lShortAvgPrice=p.lShortAvgPrice;
                        lLongOpenPrice=p.lLongOpenPrice; 
                        lShortOpenPrice=p.lShortOpenPrice;
                        lTodayBuyAvgPrice=p.lTodayBuyAvgPrice;
                        lTodaySellAvgPrice=p.lTodaySellAvgPrice;
                        lTodayNetAvgPrice=p.lTodayNetAvgPrice;

                        OpenCost=p.OpenCost;
                        lOpenCost=p.lOpenCost;
                        PositionCost=p.PositionCost;
                        lPositionCost=p.lPositionCost;


                        // TdBuyAvgPrice and TdSellAvgPrice have no long twins, so only the decimal
                        // and its text are copied.
                        TdBuyAvgPrice=p.TdBuyAvgPrice;
                        TdSellAvgPrice=p.TdSellAvgPrice;

                        AveragePriceString=p.AveragePriceString;
                        OpenPriceString=p.OpenPriceString;
                        LongAvgPriceString=p.LongAvgPriceString;
                        ShortAvgPriceString=p.ShortAvgPriceString;
                        LongOpenPriceString=p.LongOpenPriceString;
                        ShortOpenPriceString=p.ShortOpenPriceString;
                        TodayBuyAvgPriceString=p.TodayBuyAvgPriceString;
                        TodaySellAvgPriceString=p.TodaySellAvgPriceString;
                        TodayNetAvgPriceString=p.TodayNetAvgPriceString;
                        OpenCostString=p.OpenCostString;
                        PositionCostString=p.PositionCostString;
                        TdBuyAvgPriceString=p.TdBuyAvgPriceString;
                        TdSellAvgPriceString=p.TdSellAvgPriceString;





                        // Group updates take the same option-combination fields. Either path
                        // replaces all six.
                        OptCombID = p.OptCombID;
                        OptCombCode=p.OptCombCode;
                        OptCombCodeString=p.OptCombCodeString;
                        OptCombEnableAmount=p.OptCombEnableAmount;
                        LongSelfCloseVolume=p.LongSelfCloseVolume;
                        ShortSelfCloseVolume=p.ShortSelfCloseVolume;
                        // Underlying comes only from here. Group, risk-only and Greeks-only
                        // updates keep the existing value.
                        Underlying =p.Underlying;

                    }


                    // Live profit, market price, every Greek and all Ori_ values are refreshed
                    // when bGreeksUpdate is set, for any update kind other than group and
                    // risk-only. This block runs after the fill block. For the fields both blocks
                    // share, this one writes last.
                    if (p.bGreeksUpdate)
                    {
                        // UsedMarginString is likewise written in both blocks. FrozenMargin,
                        // PreMargin and SplitMargin are not touched here.
                        UsedMargin=p.UsedMargin;
                        lUsedMargin=p.lUsedMargin;


                        // Both the date-based and the trade-based floating profit come over here,
                        // together with realized profit and the long/short splits, so these
                        // figures always change as one set.
                        FloatProfitByDate=p.FloatProfitByDate;
                        lFloatProfitByDate=p.lFloatProfitByDate;
                        FloatProfitByTrade=p.FloatProfitByTrade;
                        lFloatProfitByTrade=p.lFloatProfitByTrade;
                        CloseProfitByTrade=p.CloseProfitByTrade;
                        lCloseProfitByTrade=p.lCloseProfitByTrade;
                        CloseProfitByDate=p.CloseProfitByDate;
                        lCloseProfitByDate=p.lCloseProfitByDate;
                        TodayProfit=p.TodayProfit;
                        lTodayProfit=p.lTodayProfit;
                        TotalProfit=p.TotalProfit;
                        lTotalProfit=p.lTotalProfit;
                        LongFloatProfitByDate=p.LongFloatProfitByDate;
                        lLongFloatProfitByDate=p.lLongFloatProfitByDate;
                        ShortFloatProfitByDate=p.ShortFloatProfitByDate;
                        lShortFloatProfitByDate=p.lShortFloatProfitByDate;
                        LongFloatProfitByTrade=p.LongFloatProfitByTrade;
                        lLongFloatProfitByTrade=p.lLongFloatProfitByTrade;
                        ShortFloatProfitByTrade=p.ShortFloatProfitByTrade;
                        lShortFloatProfitByTrade=p.lShortFloatProfitByTrade;


                        // Among the update paths, only this block sets the market price.
                        MarketPrice=p.MarketPrice;
                        lMarketPrice=p.lMarketPrice;

                        UsedMarginString=p.UsedMarginString;
                        FloatProfitByDateString=p.FloatProfitByDateString;
                        FloatProfitByTradeString=p.FloatProfitByTradeString;
                        CloseProfitByTradeString=p.CloseProfitByTradeString;
                        CloseProfitByDateString=p.CloseProfitByDateString;

                        TodayProfitString=p.TodayProfitString;
                        TotalProfitString=p.TotalProfitString;
                        LongFloatProfitByDateString=p.LongFloatProfitByDateString;
                        ShortFloatProfitByDateString=p.ShortFloatProfitByDateString;
                        LongFloatProfitByTradeString=p.LongFloatProfitByTradeString;
                        ShortFloatProfitByTradeString=p.ShortFloatProfitByTradeString;

                        MarketPriceString=p.MarketPriceString;
                        // Percent texts with no numeric fields, copied only here.
                        FloatProfitByDatePercentString=p.FloatProfitByDatePercentString;
                        FloatProfitByTradePercentString=p.FloatProfitByTradePercentString;


                        // The buy, sell and yesterday P&L splits are written only here. Group
                        // updates take PnL and TdBSPnL alone.
                        PnL=p.PnL;
                        TdBSPnL=p.TdBSPnL;
                        TdBuyPnL=p.TdBuyPnL;
                        TdSellPnL=p.TdSellPnL;
                        YdOrgPnL=p.YdOrgPnL;
                        YdOrgLongPnL=p.YdOrgLongPnL;
                        YdOrgShortPnL=p.YdOrgShortPnL;


                        PnLString=p.PnLString;
                        TdBSPnLString=p.TdBSPnLString;
                        TdBuyPnLString=p.TdBuyPnLString;
                        TdSellPnLString=p.TdSellPnLString;
                        YdOrgPnLString=p.YdOrgPnLString;
                        YdOrgLongPnLString=p.YdOrgLongPnLString;
                        YdOrgShortPnLString=p.YdOrgShortPnLString;


                        // This is the same Greek list as the risk-only path, so a Greeks update
                        // and a risk-only update from one sender leave these fields identical.
                        PosDelta=p.PosDelta;
                        lPosDelta=p.lPosDelta;
                        TdPosDelta=p.TdPosDelta;
                        YdPosDelta=p.YdPosDelta;
                        PosGamma=p.PosGamma;
                        lPosGamma=p.lPosGamma;
                        DDelta=p.DDelta;
                        TdDDelta=p.TdDDelta;
                        YdDDelta=p.YdDDelta;
                        DSkewDelta=p.DSkewDelta;
                        DGamma=p.DGamma;
                        DLongGamma=p.DLongGamma;
                        DShortGamma=p.DShortGamma;
                        TdDGamma=p.TdDGamma;
                        YdDGamma=p.YdDGamma;
                        PctDGamma=p.PctDGamma;
                        PctTdDGamma=p.PctTdDGamma;
                        PctYdDGamma=p.PctYdDGamma;
                        DVega=p.DVega;
                        TdDVega=p.TdDVega;
                        YdDVega=p.YdDVega;
                        DTheta=p.DTheta;
                        DLongTheta=p.DLongTheta;
                        DShortTheta=p.DShortTheta;
                        TdDTheta=p.TdDTheta;
                        YdDTheta=p.YdDTheta;
                        DRho=p.DRho;
                        TdDRho=p.TdDRho;
                        YdDRho=p.YdDRho;
                        TimeValue=p.TimeValue;
                        LongTimeValue=p.LongTimeValue;
                        ShortTimeValue=p.ShortTimeValue;
                        TdTimeValue=p.TdTimeValue;
                        YdTimeValue=p.YdTimeValue;
                        TheoPnL=p.TheoPnL;

                        TdBSTheoPnL=p.TdBSTheoPnL;
                        TdBuyTheoPnL=p.TdBuyTheoPnL;
                        TdSellTheoPnL=p.TdSellTheoPnL;
                        YdTheoPnL=p.YdTheoPnL;
                        YdLongTheoPnL=p.YdLongTheoPnL;
                        YdShortTheoPnL=p.YdShortTheoPnL;
                        PosDeltaString=p.PosDeltaString;
                        TdPosDeltaString=p.TdPosDeltaString;
                        YdPosDeltaString=p.YdPosDeltaString;
                        PosGammaString=p.PosGammaString;
                        DDeltaString=p.DDeltaString;
                        TdDDeltaString=p.TdDDeltaString;
                        YdDDeltaString=p.YdDDeltaString;
                        DSkewDeltaString=p.DSkewDeltaString;
                        DGammaString=p.DGammaString;
                        DLongGammaString=p.DLongGammaString;
                        DShortGammaString=p.DShortGammaString;
                        TdDGammaString=p.TdDGammaString;
                        YdDGammaString=p.YdDGammaString;
                        PctDGammaString=p.PctDGammaString;
                        PctTdDGammaString=p.PctTdDGammaString;
                        PctYdDGammaString=p.PctYdDGammaString;
                        DVegaString=p.DVegaString;
                        TdDVegaString=p.TdDVegaString;
                        YdDVegaString=p.YdDVegaString;
                        DThetaString=p.DThetaString;
                        DLongThetaString=p.DLongThetaString;
                        DShortThetaString=p.DShortThetaString;
                        TdDThetaString=p.TdDThetaString;
                        YdDThetaString=p.YdDThetaString;
                        DRhoString=p.DRhoString;
                        TdDRhoString=p.TdDRhoString;
                        YdDRhoString=p.YdDRhoString;
                        TimeValueString=p.TimeValueString;
                        LongTimeValueString=p.LongTimeValueString;
                        ShortTimeValueString=p.ShortTimeValueString;
                        TdTimeValueString=p.TdTimeValueString;
                        YdTimeValueString=p.YdTimeValueString;
                        TheoPnLString=p.TheoPnLString;
                        TdBSTheoPnLString=p.TdBSTheoPnLString;
                        TdBuyTheoPnLString=p.TdBuyTheoPnLString;
                        TdSellTheoPnLString=p.TdSellTheoPnLString;
                        YdTheoPnLString=p.YdTheoPnLString;
                        YdLongTheoPnLString=p.YdLongTheoPnLString;
                        YdShortTheoPnLString=p.YdShortTheoPnLString;

                        DCharm=p.DCharm;
                        DVanna=p.DVanna;
                        PctDVanna=p.PctDVanna;
                        DVomma=p.DVomma;
                        DSpeed=p.DSpeed;
                        DZomma=p.DZomma;

                        DCharmString=p.DCharmString;
                        DVannaString=p.DVannaString;
                        PctDVannaString=p.PctDVannaString;
                        DVommaString=p.DVommaString;
                        DSpeedString=p.DSpeedString;
                        DZommaString=p.DZommaString;
                        // This block copies every Ori_ value, as group updates do, while the
                        // risk-only path copies only six.
                        Ori_DDelta=p.Ori_DDelta;
                        Ori_TdDDelta=p.Ori_TdDDelta;
                        Ori_YdDDelta=p.Ori_YdDDelta;
                        Ori_DSkewDelta=p.Ori_DSkewDelta;
                        Ori_DGamma=p.Ori_DGamma;
                        Ori_DLongGamma=p.Ori_DLongGamma;
                        Ori_DShortGamma=p.Ori_DShortGamma;
                        Ori_TdDGamma=p.Ori_TdDGamma;
                        Ori_YdDGamma=p.Ori_YdDGamma;
                        Ori_PctDGamma=p.Ori_PctDGamma;
                        Ori_PctTdDGamma=p.Ori_PctTdDGamma;
                        Ori_PctYdDGamma=p.Ori_PctYdDGamma;
                        Ori_DVega=p.Ori_DVega;
                        Ori_TdDVega=p.Ori_TdDVega;
                        Ori_YdDVega=p.Ori_YdDVega;
                        Ori_DTheta=p.Ori_DTheta;
                        Ori_DLongTheta=p.Ori_DLongTheta;
                        Ori_DShortTheta=p.Ori_DShortTheta;
                        Ori_TdDTheta=p.Ori_TdDTheta;
                        Ori_YdDTheta=p.Ori_YdDTheta;
                        Ori_DRho=p.Ori_DRho;
                        Ori_TdDRho=p.Ori_TdDRho;
                        Ori_YdDRho=p.Ori_YdDRho;
                        Ori_TimeValue=p.Ori_TimeValue;
                        Ori_LongTimeValue=p.Ori_LongTimeValue;
                        Ori_ShortTimeValue=p.Ori_ShortTimeValue;
                        Ori_TdTimeValue=p.Ori_TdTimeValue;
                        Ori_YdTimeValue=p.Ori_YdTimeValue;
                        Ori_DCharm=p.Ori_DCharm;
                        Ori_DVanna=p.Ori_DVanna;
                        Ori_PctDVanna=p.Ori_PctDVanna;
                        Ori_DVomma=p.Ori_DVomma;
                        Ori_DSpeed=p.Ori_DSpeed;
                        Ori_DZomma=p.Ori_DZomma;
                        // The theoretical market values and their texts are also taken on the
                        // risk-only path.
                        TheoMktVal=p.TheoMktVal;
                        lTheoMktVal=p.lTheoMktVal;
                        TheoMktValString=p.TheoMktValString;
                        EndTheoMktVal=p.EndTheoMktVal;
                        EndTheoMktValString=p.EndTheoMktValString;
                        // These three, with their texts, are also taken by group updates but not
                        // by risk-only updates.
                        EndTheoryByTrade=p.EndTheoryByTrade;
                        TheoPnLByTrade=p.TheoPnLByTrade;
                        Theory=p.Theory;

                        EndTheoryByTradeString = p.EndTheoryByTradeString;
                        TheoPnLByTradeString = p.TheoPnLByTradeString;
                        TheoryString = p.TheoryString;
                 
                    }


                    // Runs for every kind that reaches the else branch, whatever the flags say.
                    // This covers estimated commission, availability, leverage text and the three
                    // groups of order, deal and delete counts. Group and risk-only updates never
                    // touch these values.
                    PositionLeverageRatioString=p.PositionLeverageRatioString;
                    // The estimated commission is refreshed on every else-path update,
                    // independently of Commission in the fill block.
                    EstCommission=p.EstCommission;
                    lEstCommission=p.lEstCommission;
                    EstCommissionString=p.EstCommissionString;
                    // LongAvailable is set only here.
                    LockExecFrozen=p.LockExecFrozen;
                    LongAvailable=p.LongAvailable;
                    ShortAvailable=p.ShortAvailable;

                    // The counts are kept in three independent groups: overall, option and
                    // underlying. Each is copied as given; none is summed from the others here.
                    OrderNumbers = p.OrderNumbers;
                    DealNumbers = p.DealNumbers;
                    DeleteNumbers = p.DeleteNumbers;

                    OrderNumbersOpt = p.OrderNumbersOpt;
                    DealNumbersOpt = p.DealNumbersOpt;
                    DeleteNumbersOpt = p.DeleteNumbersOpt;

                    OrderNumbersUnderly = p.OrderNumbersUnderly;
                    DealNumbersUnderly = p.DealNumbersUnderly;
                    DeleteNumbersUnderly = p.DeleteNumbersUnderly;
                }
                // Detail rows are replaced on every successful update, whatever the update kind.
                // The row objects themselves are added, not copied, so both positions then hold
                // references to the same Position rows. Clear and Add raise CollectionChanged, and
                // a collection bound to a WPF view must be changed on that view's dispatcher
                // thread.
                // If p shares this instance's DetailData collection, the rows are left as they are.
                if (!ReferenceEquals(DetailData, p.DetailData))
                {
                    // Clear runs before the loop. If enumerating the sender's rows throws, this
                    // instance is left with no rows.
                    DetailData.Clear();
                    // If the sender's collection is changed while this loop runs, its enumerator
                    // throws InvalidOperationException.
                    foreach (var data in p.DetailData)
                    {
                        // Clear raises one Reset notification and each Add raises its own event.
                        // Copying three rows raises one Reset followed by three Add events.
                        DetailData.Add(data);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new Position carrying this one's field values. DetailData is the same
        /// collection instance, not a new one: adding or removing rows through either object shows
        /// in both, and the next update on either clears the shared list. Members absent from the
        /// initializer take their declared defaults in the copy. This makes bRtUpdate and
        /// bGreeksUpdate true and IsSim and IsSpread false, regardless of this instance. The
        /// assignment to TransactionTimeUTC goes through its setter, so the copy's Time is rebuilt
        /// from it.
        /// </summary>
        public IPositionTemplate clone()
        {
            // The constructor and field initializers run first, giving a new empty collection and
            // long.MinValue in every Ori_ field, and each assignment below then overwrites them.
            // The DetailData assignment swaps in the source's collection, so the fresh empty one
            // is discarded.
            return new Position()
            {
                Key=Key,
                iUpdateType=iUpdateType,
                LoginID=LoginID,
                UserName=UserName,
                BrokerID=BrokerID,
                BrokerName=BrokerName,
                AccountID=AccountID,
                AccountName=ShowAccount,
                ShowAccount=ShowAccount,
                SymbolType=SymbolType,
                Symbol=Symbol,
                TradeSymbol=TradeSymbol,
                Product=Product,
                ProductShowName=ProductShowName,
                SymbolA=SymbolA,
                SymbolB=SymbolB,
                SpreadType=SpreadType,
                Exchange=Exchange,
                Security=Security,
                Security2=Security2,
                Month=Month,
                Month2=Month2,
                CallPut=CallPut,
                CallPut2=CallPut2,
                CurrencyToClient=CurrencyToClient,
                Currency=Currency,
                Strike=Strike,
                Strike2=Strike2,
                StrikeString=StrikeString,
                Strike2String=Strike2String,
                SpreadTypeString=SpreadTypeString,
                TransactionTimeUTC=TransactionTimeUTC,
                IsMultiLegs=IsMultiLegs,
                BSType=BSType,
                BSType1=BSType1,
                BSType2=BSType2,
                BuySell=BuySell,
                OpenDateUTC=OpenDateUTC,
                OpenVolume=OpenVolume,
                CloseVolume=CloseVolume,
                OpenAmount=OpenAmount,
                CloseAmount=CloseAmount,
                lOpenAmount=lOpenAmount,
                lCloseAmount=lCloseAmount,
                Commission=Commission,
                lCommission=lCommission,
                EstCommission=EstCommission,
                lEstCommission=lEstCommission,
                UsedMargin=UsedMargin,
                lUsedMargin=lUsedMargin,
                PreMargin=PreMargin,
                FrozenMargin=FrozenMargin,
                lFrozenMargin=lFrozenMargin,
                SplitMargin=SplitMargin,
                lSplitMargin=lSplitMargin,
                SettlementPrice=SettlementPrice,
                PrevSettlementPrice=PrevSettlementPrice,
                LongFrozenAmount=LongFrozenAmount,
                ShortFrozenAmount=ShortFrozenAmount,
                OpenAmountString=OpenAmountString,
                CloseAmountString=CloseAmountString,
                CommissionString=CommissionString,
                EstCommissionString=EstCommissionString,
                UsedMarginString=UsedMarginString,
                PreMarginString=PreMarginString,
                FrozenMarginString=FrozenMarginString,
                SplitMarginString=SplitMarginString,
                SettlementPriceString=SettlementPriceString,
                PrevSettlementPriceString=PrevSettlementPriceString,
                LongFrozenAmountString=LongFrozenAmountString,
                ShortFrozenAmountString=ShortFrozenAmountString,
                HedgeFlag=HedgeFlag,
                Quantity=Quantity,
                Covered=Covered,
                SumLongQty=SumLongQty,
                SumShortQty=SumShortQty,
                CombLongPosition=CombLongPosition,
                CombShortPosition=CombShortPosition,
                TodayLongQty=TodayLongQty,
                TodayShortQty=TodayShortQty,
                YdLongQty=YdLongQty,
                YdShortQty=YdShortQty,
                WorkingLong=WorkingLong,
                WorkingShort=WorkingShort,
                TodayBuyQty=TodayBuyQty,
                TodaySellQty=TodaySellQty,
                TodayTotalQty=TodayTotalQty,
                LongFrozen=LongFrozen,
                ShortFrozen=ShortFrozen,
                LockExecFrozen=LockExecFrozen,
                LongAvailable=LongAvailable,
                ShortAvailable=ShortAvailable,
                TodayNetQty=TodayNetQty,
                NetQty=NetQty,
                NetSide=NetSide,
                TodayQty=TodayQty,
                YQty=YQty,
                TdOpenQty=TdOpenQty,
                TdCloseQty=TdCloseQty,
                YdOrgLongQty=YdOrgLongQty,
                YdOrgShortQty=YdOrgShortQty,
                YdOrgQty=YdOrgQty,
                AveragePrice=AveragePrice,
                OpenPrice=OpenPrice,
                LongAvgPrice=LongAvgPrice,
                ShortAvgPrice=ShortAvgPrice,
                LongOpenPrice=LongOpenPrice,
                ShortOpenPrice=ShortOpenPrice,
                TodayBuyAvgPrice=TodayBuyAvgPrice,
                TodaySellAvgPrice=TodaySellAvgPrice,
                TodayNetAvgPrice=TodayNetAvgPrice,
                lAveragePrice=lAveragePrice,
                lOpenPrice=lOpenPrice,
                lLongAvgPrice=lLongAvgPrice,
                lShortAvgPrice=lShortAvgPrice,
                lLongOpenPrice=lLongOpenPrice,
                lShortOpenPrice=lShortOpenPrice,
                lTodayBuyAvgPrice=lTodayBuyAvgPrice,
                lTodaySellAvgPrice=lTodaySellAvgPrice,
                lTodayNetAvgPrice=lTodayNetAvgPrice,
                OpenCost=OpenCost,
                lOpenCost=lOpenCost,
                PositionCost=PositionCost,
                lPositionCost=lPositionCost,
                FloatProfitByDate=FloatProfitByDate,
                lFloatProfitByDate=lFloatProfitByDate,
                FloatProfitByTrade=FloatProfitByTrade,
                lFloatProfitByTrade=lFloatProfitByTrade,
                CloseProfitByTrade=CloseProfitByTrade,
                lCloseProfitByTrade=lCloseProfitByTrade,
                CloseProfitByDate=CloseProfitByDate,
                lCloseProfitByDate=lCloseProfitByDate,
                TodayProfit=TodayProfit,
                lTodayProfit=lTodayProfit,
                TotalProfit=TotalProfit,
                lTotalProfit=lTotalProfit,
                LongFloatProfitByDate=LongFloatProfitByDate,
                lLongFloatProfitByDate=lLongFloatProfitByDate,
                ShortFloatProfitByDate=ShortFloatProfitByDate,
                lShortFloatProfitByDate=lShortFloatProfitByDate,
                LongFloatProfitByTrade=LongFloatProfitByTrade,
                lLongFloatProfitByTrade=lLongFloatProfitByTrade,
                ShortFloatProfitByTrade=ShortFloatProfitByTrade,
                lShortFloatProfitByTrade=lShortFloatProfitByTrade,
                MarketPrice=MarketPrice,
                lMarketPrice=lMarketPrice,
                TdBuyAvgPrice=TdBuyAvgPrice,
                TdSellAvgPrice=TdSellAvgPrice,
                PnL=PnL,
                TdBSPnL=TdBSPnL,
                TdBuyPnL=TdBuyPnL,
                TdSellPnL=TdSellPnL,
                YdOrgPnL=YdOrgPnL,
                YdOrgLongPnL=YdOrgLongPnL,
                YdOrgShortPnL=YdOrgShortPnL,
                AveragePriceString=AveragePriceString,
                OpenPriceString=OpenPriceString,
                LongAvgPriceString=LongAvgPriceString,
                ShortAvgPriceString=ShortAvgPriceString,
                LongOpenPriceString=LongOpenPriceString,
                ShortOpenPriceString=ShortOpenPriceString,
                TodayBuyAvgPriceString=TodayBuyAvgPriceString,
                TodaySellAvgPriceString=TodaySellAvgPriceString,
                TodayNetAvgPriceString=TodayNetAvgPriceString,
                OpenCostString=OpenCostString,
                PositionCostString=PositionCostString,
                FloatProfitByDateString=FloatProfitByDateString,
                FloatProfitByTradeString=FloatProfitByTradeString,
                CloseProfitByTradeString=CloseProfitByTradeString,
                CloseProfitByDateString=CloseProfitByDateString,
                TodayProfitString=TodayProfitString,
                TotalProfitString=TotalProfitString,
                LongFloatProfitByDateString=LongFloatProfitByDateString,
                ShortFloatProfitByDateString=ShortFloatProfitByDateString,
                LongFloatProfitByTradeString=LongFloatProfitByTradeString,
                ShortFloatProfitByTradeString=ShortFloatProfitByTradeString,
                MarketPriceString=MarketPriceString,
                FloatProfitByDatePercentString=FloatProfitByDatePercentString,
                FloatProfitByTradePercentString=FloatProfitByTradePercentString,
                TdBuyAvgPriceString=TdBuyAvgPriceString,
                TdSellAvgPriceString=TdSellAvgPriceString,
                PositionLeverageRatioString=PositionLeverageRatioString,
                PnLString=PnLString,
                TdBSPnLString=TdBSPnLString,
                TdBuyPnLString=TdBuyPnLString,
                TdSellPnLString=TdSellPnLString,
                YdOrgPnLString=YdOrgPnLString,
                YdOrgLongPnLString=YdOrgLongPnLString,
                YdOrgShortPnLString=YdOrgShortPnLString,
                PosDelta=PosDelta,
                lPosDelta=lPosDelta,
                TdPosDelta=TdPosDelta,
                YdPosDelta=YdPosDelta,
                PosGamma=PosGamma,
                lPosGamma=lPosGamma,
                DDelta=DDelta,
                TdDDelta=TdDDelta,
                YdDDelta=YdDDelta,
                DSkewDelta=DSkewDelta,
                DGamma=DGamma,
                DLongGamma=DLongGamma,
                DShortGamma=DShortGamma,
                TdDGamma=TdDGamma,
                YdDGamma=YdDGamma,
                PctDGamma=PctDGamma,
                PctTdDGamma=PctTdDGamma,
                PctYdDGamma=PctYdDGamma,
                DVega=DVega,
                TdDVega=TdDVega,
                YdDVega=YdDVega,
                DTheta=DTheta,
                DLongTheta=DLongTheta,
                DShortTheta=DShortTheta,
                TdDTheta=TdDTheta,
                YdDTheta=YdDTheta,
                DRho=DRho,
                TdDRho=TdDRho,
                YdDRho=YdDRho,
                TimeValue=TimeValue,
                LongTimeValue=LongTimeValue,
                ShortTimeValue=ShortTimeValue,
                TdTimeValue=TdTimeValue,
                YdTimeValue=YdTimeValue,
                TheoPnL=TheoPnL,
                TdBSTheoPnL=TdBSTheoPnL,
                TdBuyTheoPnL=TdBuyTheoPnL,
                TdSellTheoPnL=TdSellTheoPnL,
                YdTheoPnL=YdTheoPnL,
                YdLongTheoPnL=YdLongTheoPnL,
                YdShortTheoPnL=YdShortTheoPnL,
                TheoMktVal=TheoMktVal,
                lTheoMktVal=lTheoMktVal,
                EndTheoMktVal=EndTheoMktVal,
                EndTheoMktValString=EndTheoMktValString,
                PosDeltaString=PosDeltaString,
                TdPosDeltaString=TdPosDeltaString,
                YdPosDeltaString=YdPosDeltaString,
                PosGammaString=PosGammaString,
                DDeltaString=DDeltaString,
                TdDDeltaString=TdDDeltaString,
                YdDDeltaString=YdDDeltaString,
                DSkewDeltaString=DSkewDeltaString,
                DGammaString=DGammaString,
                DLongGammaString=DLongGammaString,
                DShortGammaString=DShortGammaString,
                TdDGammaString=TdDGammaString,
                YdDGammaString=YdDGammaString,
                PctDGammaString=PctDGammaString,
                PctTdDGammaString=PctTdDGammaString,
                PctYdDGammaString=PctYdDGammaString,
                DVegaString=DVegaString,
                TdDVegaString=TdDVegaString,
                YdDVegaString=YdDVegaString,
                DThetaString=DThetaString,
                DLongThetaString=DLongThetaString,
                DShortThetaString=DShortThetaString,
                TdDThetaString=TdDThetaString,
                YdDThetaString=YdDThetaString,
                DRhoString=DRhoString,
                TdDRhoString=TdDRhoString,
                YdDRhoString=YdDRhoString,
                TimeValueString=TimeValueString,
                LongTimeValueString=LongTimeValueString,
                ShortTimeValueString=ShortTimeValueString,
                TdTimeValueString=TdTimeValueString,
                YdTimeValueString=YdTimeValueString,
                TheoPnLString=TheoPnLString,
                TdBSTheoPnLString=TdBSTheoPnLString,
                TdBuyTheoPnLString=TdBuyTheoPnLString,
                TdSellTheoPnLString=TdSellTheoPnLString,
                YdTheoPnLString=YdTheoPnLString,
                YdLongTheoPnLString=YdLongTheoPnLString,
                YdShortTheoPnLString=YdShortTheoPnLString,
                TheoMktValString=TheoMktValString,
                DCharm=DCharm,
                DVanna=DVanna,
                PctDVanna=PctDVanna,
                DVomma=DVomma,
                DSpeed=DSpeed,
                DZomma=DZomma,
                DCharmString=DCharmString,
                DVannaString=DVannaString,
                PctDVannaString=PctDVannaString,
                DVommaString=DVommaString,
                DSpeedString=DSpeedString,
                DZommaString=DZommaString,
                Underlying=Underlying,
                DetailData=DetailData,
                OrderNumbers=OrderNumbers,
                DealNumbers=DealNumbers,
                DeleteNumbers=DeleteNumbers,
                OrderNumbersOpt=OrderNumbersOpt,
                DealNumbersOpt=DealNumbersOpt,
                DeleteNumbersOpt=DeleteNumbersOpt,
                OrderNumbersUnderly=OrderNumbersUnderly,
                DealNumbersUnderly=DealNumbersUnderly,
                DeleteNumbersUnderly=DeleteNumbersUnderly,
                OptCombID=OptCombID,
                OptCombCode=OptCombCode,
                OptCombCodeString=OptCombCodeString,
                OptCombEnableAmount=OptCombEnableAmount,
                LongSelfCloseVolume=LongSelfCloseVolume,
                ShortSelfCloseVolume=ShortSelfCloseVolume,
                Ori_DDelta=Ori_DDelta,
                Ori_TdDDelta=Ori_TdDDelta,
                Ori_YdDDelta=Ori_YdDDelta,
                Ori_DSkewDelta=Ori_DSkewDelta,
                Ori_DGamma=Ori_DGamma,
                Ori_DLongGamma=Ori_DLongGamma,
                Ori_DShortGamma=Ori_DShortGamma,
                Ori_TdDGamma=Ori_TdDGamma,
                Ori_YdDGamma=Ori_YdDGamma,
                Ori_PctDGamma=Ori_PctDGamma,
                Ori_PctTdDGamma=Ori_PctTdDGamma,
                Ori_PctYdDGamma=Ori_PctYdDGamma,
                Ori_DVega=Ori_DVega,
                Ori_TdDVega=Ori_TdDVega,
                Ori_YdDVega=Ori_YdDVega,
                Ori_DTheta=Ori_DTheta,
                Ori_DLongTheta=Ori_DLongTheta,
                Ori_DShortTheta=Ori_DShortTheta,
                Ori_TdDTheta=Ori_TdDTheta,
                Ori_YdDTheta=Ori_YdDTheta,
                Ori_DRho=Ori_DRho,
                Ori_TdDRho=Ori_TdDRho,
                Ori_YdDRho=Ori_YdDRho,
                Ori_TimeValue=Ori_TimeValue,
                Ori_LongTimeValue=Ori_LongTimeValue,
                Ori_ShortTimeValue=Ori_ShortTimeValue,
                Ori_TdTimeValue=Ori_TdTimeValue,
                Ori_YdTimeValue=Ori_YdTimeValue,
                Ori_DCharm=Ori_DCharm,
                Ori_DVanna=Ori_DVanna,
                Ori_PctDVanna=Ori_PctDVanna,
                Ori_DVomma=Ori_DVomma,
                Ori_DSpeed=Ori_DSpeed,
                Ori_DZomma=Ori_DZomma,
                EndTheoryByTrade=EndTheoryByTrade,
                TheoPnLByTrade=TheoPnLByTrade,
                Theory=Theory,
                EndTheoryByTradeString=EndTheoryByTradeString,
                TheoPnLByTradeString=TheoPnLByTradeString,
                TheoryString=TheoryString
            };
        }

        /// <summary>
        /// Both flags start true, so a Position built without setting them is merged in full by
        /// update: identity, fill, margin and risk fields all copied. A sender that wants to push
        /// only part of its data must clear the flag for the part it leaves out.
        /// </summary>
        public bool bRtUpdate { get; set; } = true;
        /// <summary>
        /// update reads bGreeksUpdate only on the else path; group and risk-only updates ignore it.
        /// bRtUpdate is read twice, once to gate the identity block and once in the fill condition.
        /// </summary>
        public bool bGreeksUpdate { get; set; } = true;
        /// <summary>
        /// Every Ori_ value starts at long.MinValue rather than zero, so a reader can tell a value
        /// that was never filled in from a real zero. A copy made by clone keeps this marker.
        /// update also carries it over unchanged when the incoming position never set the field.
        /// </summary>
        public long Ori_DDelta { get; set; } = long.MinValue;
        public long Ori_TdDDelta { get; set; } = long.MinValue;
        public long Ori_YdDDelta { get; set; } = long.MinValue;
        public long Ori_DSkewDelta { get; set; } = long.MinValue;
        public long Ori_DGamma { get; set; } = long.MinValue;
        public long Ori_DLongGamma { get; set; } = long.MinValue;
        public long Ori_DShortGamma { get; set; } = long.MinValue;
        public long Ori_TdDGamma { get; set; } = long.MinValue;
        public long Ori_YdDGamma { get; set; } = long.MinValue;
        public long Ori_PctDGamma { get; set; } = long.MinValue;
        public long Ori_PctTdDGamma { get; set; } = long.MinValue;
        public long Ori_PctYdDGamma { get; set; } = long.MinValue;
        public long Ori_DVega { get; set; } = long.MinValue;
        public long Ori_TdDVega { get; set; } = long.MinValue;
        public long Ori_YdDVega { get; set; } = long.MinValue;
        public long Ori_DTheta { get; set; } = long.MinValue;
        public long Ori_DLongTheta { get; set; } = long.MinValue;
        public long Ori_DShortTheta { get; set; } = long.MinValue;
        public long Ori_TdDTheta { get; set; } = long.MinValue;
        public long Ori_YdDTheta { get; set; } = long.MinValue;
        public long Ori_DRho { get; set; } = long.MinValue;
        public long Ori_TdDRho { get; set; } = long.MinValue;
        public long Ori_YdDRho { get; set; } = long.MinValue;
        public long Ori_TimeValue { get; set; } = long.MinValue;
        public long Ori_LongTimeValue { get; set; } = long.MinValue;
        public long Ori_ShortTimeValue { get; set; } = long.MinValue;
        public long Ori_TdTimeValue { get; set; } = long.MinValue;
        public long Ori_YdTimeValue { get; set; } = long.MinValue;
        /// <summary>
        /// Ori_DCharm through Ori_DZomma are the six copied on every path that takes Ori_ values,
        /// the risk-only path included.
        /// </summary>
        public long Ori_DCharm { get; set; } = long.MinValue;
        public long Ori_DVanna { get; set; } = long.MinValue;
        public long Ori_PctDVanna { get; set; } = long.MinValue;
        public long Ori_DVomma { get; set; } = long.MinValue;
        public long Ori_DSpeed { get; set; } = long.MinValue;
        public long Ori_DZomma { get; set; } = long.MinValue;
    }
}
