/*
 * Defines the data shapes for the quote side: live quotes, Greeks and volatility figures,
 * user-defined series, per-second and tick history, trade matches, minute and day bars,
 * price-level volume, and exchange and symbol-lookup results. Nearly all are flat auto-properties
 * with public setters and no checks. Numbers sit beside ...String companions that are written
 * separately, so a value and its text can disagree until both are set. Constructors that take
 * arguments fill only identity or core fields and leave everything else at its default. The only
 * behaviors are GetDisplayExchange's name-to-code fallback and MatchListData's hand-off to
 * Json.NET.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// A quote of one symbol as the quote service pushes it; prices are the core's raw long values, the *String members their display text.
    /// </summary>
    public class QuoteData
    {
        /// <summary>
        /// A new QuoteData holds 0 in every number, false in Clear and null, not empty text, in
        /// every String member. Display code must handle null until the String members are filled.
        /// </summary>
        public long Amount { get; set; }
        public string AmountString { get; set; }
        /// <summary>
        /// Ask and AskVolume stand apart from the nine-level ladder Ask1..Ask9 with
        /// AskVolume1..AskVolume9, and BestAsk is a third separate field. Nothing here copies Ask1
        /// into Ask or BestAsk, or keeps the ladder in price order.
        /// </summary>
        public long Ask { get; set; }
        public long Ask1 { get; set; }
        public string Ask1String { get; set; }
        public long Ask2 { get; set; }
        public string Ask2String { get; set; }
        public long Ask3 { get; set; }
        public string Ask3String { get; set; }
        public long Ask4 { get; set; }
        public string Ask4String { get; set; }
        public long Ask5 { get; set; }
        public string Ask5String { get; set; }
        public long Ask6 { get; set; }
        public string Ask6String { get; set; }
        public long Ask7 { get; set; }
        public string Ask7String { get; set; }
        public long Ask8 { get; set; }
        public string Ask8String { get; set; }
        public long Ask9 { get; set; }
        public string Ask9String { get; set; }
        public int AskSize { get; set; }
        public string AskString { get; set; }
        public int AskVolume { get; set; }
        public int AskVolume1 { get; set; }
        public int AskVolume2 { get; set; }
        public int AskVolume3 { get; set; }
        public int AskVolume4 { get; set; }
        public int AskVolume5 { get; set; }
        public int AskVolume6 { get; set; }
        public int AskVolume7 { get; set; }
        public int AskVolume8 { get; set; }
        public int AskVolume9 { get; set; }
        /// <summary>
        /// AvgPrice is stored, not computed from Amount and Volume, so it keeps its last assigned
        /// value when those change.
        /// </summary>
        public long AvgPrice { get; set; }
        public string AvgPriceString { get; set; }
        public long BackAdjustFactor { get; set; }
        public string BackAdjustFactorString { get; set; }
        public int BeginDate { get; set; }
        public long BestAsk { get; set; }
        public string BestAskString { get; set; }
        public int BestAskVolume { get; set; }
        public long BestBid { get; set; }
        public string BestBidString { get; set; }
        public int BestBidVolume { get; set; }
        /// <summary>
        /// The bid side mirrors the ask side. Bid, Bid1..Bid9 with BidVolume1..BidVolume9, BidSize
        /// and BestBid are all independent settable fields with no ordering check.
        /// </summary>
        public long Bid { get; set; }
        public long Bid1 { get; set; }
        public string Bid1String { get; set; }
        public long Bid2 { get; set; }
        public string Bid2String { get; set; }
        public long Bid3 { get; set; }
        public string Bid3String { get; set; }
        public long Bid4 { get; set; }
        public string Bid4String { get; set; }
        public long Bid5 { get; set; }
        public string Bid5String { get; set; }
        public long Bid6 { get; set; }
        public string Bid6String { get; set; }
        public long Bid7 { get; set; }
        public string Bid7String { get; set; }
        public long Bid8 { get; set; }
        public string Bid8String { get; set; }
        public long Bid9 { get; set; }
        public string Bid9String { get; set; }
        public int BidSize { get; set; }
        public string BidString { get; set; }
        public int BidVolume { get; set; }
        public int BidVolume1 { get; set; }
        public int BidVolume2 { get; set; }
        public int BidVolume3 { get; set; }
        public int BidVolume4 { get; set; }
        public int BidVolume5 { get; set; }
        public int BidVolume6 { get; set; }
        public int BidVolume7 { get; set; }
        public int BidVolume8 { get; set; }
        public int BidVolume9 { get; set; }
        /// <summary>
        /// The three Break prices are independent longs. No rule that BreakLowerLimitPrice &lt;=
        /// BreakRefPrice &lt;= BreakUpperLimitPrice is enforced here.
        /// </summary>
        public long BreakLowerLimitPrice { get; set; }
        public string BreakLowerLimitPriceString { get; set; }
        public long BreakRefPrice { get; set; }
        public string BreakRefPriceString { get; set; }
        public long BreakUpperLimitPrice { get; set; }
        public string BreakUpperLimitPriceString { get; set; }
        /// <summary>
        /// BuyCount, BuyQuantity and BuyVolume are ints, while Volume, TradeVolume and SimVolume
        /// are longs. Moving a long volume into one of these needs an explicit cast, which in
        /// unchecked code silently truncates values above 2,147,483,647.
        /// </summary>
        public int BuyCount { get; set; }
        public int BuyQuantity { get; set; }
        public int BuyVolume { get; set; }
        public string CallPut { get; set; }
        /// <summary>
        /// Change has a numeric value, but its percentage exists only as ChangePercentString. There
        /// is no numeric percent member, so a percent must be computed by whoever fills the text.
        /// </summary>
        public long Change { get; set; }
        public string ChangePercentString { get; set; }
        public string ChangeString { get; set; }
        public bool Clear { get; set; }
        /// <summary>
        /// The time members differ in type. CloseTime, OpenTime and PreciseTime are strings, while
        /// FilledTime is an int with FilledTimeString beside it.
        /// </summary>
        public string CloseTime { get; set; }
        public long ClosingPrice { get; set; }
        public string ClosingPriceString { get; set; }
        /// <summary>
        /// Deposit has no String twin while UsedMargin has one, so displaying Deposit means
        /// formatting the long directly.
        /// </summary>
        public long Deposit { get; set; }
        public long DerivativeAsk { get; set; }
        public string DerivativeAskString { get; set; }
        public int DerivativeAskVolume { get; set; }
        public long DerivativeBid { get; set; }
        public string DerivativeBidString { get; set; }
        public int DerivativeBidVolume { get; set; }
        public int EndDate { get; set; }
        public string Exchange { get; set; }
        public string ExchangeName { get; set; }
        /// <summary>
        /// Date members are mixed as well. BeginDate, EndDate, TradeDate and TradingDate are ints,
        /// while ExpiryDate and YTradeDate are strings.
        /// </summary>
        public string ExpiryDate { get; set; }
        public int FilledTime { get; set; }
        public string FilledTimeString { get; set; }
        public decimal FirstDerivedAsk { get; set; }
        public int FirstDerivedAskVolume { get; set; }
        public string FirstDerivedBid { get; set; }
        public int FirstDerivedBidVolume { get; set; }
        public int FlagOfBuySell { get; set; }
        public string Future { get; set; }
        public string HOT { get; set; }
        public long HighPrice { get; set; }
        public string HighPriceString { get; set; }
        public decimal Level2Ask { get; set; }
        /// <summary>
        /// The numbered Level2 levels on both sides are decimals with no String companions and no
        /// volume fields, unlike the long-based Ask1..Ask9 and Bid1..Bid9 ladders.
        /// </summary>
        public decimal Level2Ask1 { get; set; }
        public decimal Level2Ask2 { get; set; }
        public decimal Level2Ask3 { get; set; }
        public decimal Level2Ask4 { get; set; }
        public decimal Level2Ask5 { get; set; }
        public decimal Level2Ask6 { get; set; }
        public decimal Level2Ask7 { get; set; }
        public decimal Level2Ask8 { get; set; }
        public decimal Level2Ask9 { get; set; }
        public string Level2Bid { get; set; }
        public decimal Level2Bid1 { get; set; }
        public decimal Level2Bid2 { get; set; }
        public decimal Level2Bid3 { get; set; }
        public decimal Level2Bid4 { get; set; }
        public decimal Level2Bid5 { get; set; }
        public decimal Level2Bid6 { get; set; }
        public decimal Level2Bid7 { get; set; }
        public decimal Level2Bid8 { get; set; }
        public decimal Level2Bid9 { get; set; }
        public long LowPrice { get; set; }
        public string LowPriceString { get; set; }
        /// <summary>
        /// LowerLimitPrice and UpperLimitPrice are stored as given. No check keeps TradingPrice,
        /// SimPrice or the ladder prices between them.
        /// </summary>
        public long LowerLimitPrice { get; set; }
        public string LowerLimitPriceString { get; set; }
        /// <summary>
        /// MidPrice is a stored field, not computed from Bid and Ask, so it keeps its last assigned
        /// value when either side changes.
        /// </summary>
        public long MidPrice { get; set; }
        public string MidPriceString { get; set; }
        public string Month { get; set; }
        public int OpenInterest { get; set; }
        public string OpenTime { get; set; }
        public long OpeningPrice { get; set; }
        public string OpeningPriceString { get; set; }
        public string OptionStyle { get; set; }
        public string PreciseTime { get; set; }
        public long ReferencePrice { get; set; }
        public string ReferencePriceString { get; set; }
        public string RongDuanSymbol { get; set; }
        /// <summary>
        /// The SP_ members are named after option sensitivities such as Delta, Gamma and Vega. They
        /// come in plain, D-prefixed and 1Pct forms, and each long has its own String twin. None is
        /// derived from another inside this class.
        /// </summary>
        public long SP_1PctDDelta { get; set; }
        public string SP_1PctDDeltaString { get; set; }
        public long SP_1PctDGamma { get; set; }
        public string SP_1PctDGammaString { get; set; }
        public long SP_Charm { get; set; }
        public string SP_CharmString { get; set; }
        public long SP_DCharm { get; set; }
        public string SP_DCharmString { get; set; }
        public long SP_DDelta { get; set; }
        public string SP_DDeltaString { get; set; }
        public long SP_DGamma { get; set; }
        public string SP_DGammaString { get; set; }
        public long SP_DRho { get; set; }
        public string SP_DRhoString { get; set; }
        public long SP_DSpeed { get; set; }
        public string SP_DSpeedString { get; set; }
        public long SP_DTheta { get; set; }
        public string SP_DThetaString { get; set; }
        public long SP_DVanna { get; set; }
        public string SP_DVannaString { get; set; }
        public long SP_DVega { get; set; }
        public string SP_DVegaString { get; set; }
        public long SP_DVomma { get; set; }
        public string SP_DVommaString { get; set; }
        public long SP_DZomma { get; set; }
        public string SP_DZommaString { get; set; }
        public long SP_Delta { get; set; }
        public string SP_DeltaString { get; set; }
        public long SP_Gamma { get; set; }
        public string SP_GammaString { get; set; }
        public long SP_IV { get; set; }
        public string SP_IVString { get; set; }
        public long SP_Rho { get; set; }
        public string SP_RhoString { get; set; }
        public long SP_Speed { get; set; }
        public string SP_SpeedString { get; set; }
        public long SP_Theta { get; set; }
        public string SP_ThetaString { get; set; }
        public long SP_Vanna { get; set; }
        public string SP_VannaString { get; set; }
        public long SP_Vega { get; set; }
        public string SP_VegaString { get; set; }
        public long SP_Vomma { get; set; }
        public string SP_VommaString { get; set; }
        public long SP_Zomma { get; set; }
        public string SP_ZommaString { get; set; }
        public decimal Security { get; set; }
        public string SecurityName { get; set; }
        /// <summary>
        /// SecurityType is free text while SymbolType is the SymbolType enum. Nothing here keeps
        /// the two consistent.
        /// </summary>
        public string SecurityType { get; set; }
        public int SellCount { get; set; }
        public int SellQuantity { get; set; }
        public int SellVolume { get; set; }
        public string SetPRIADJ { get; set; }
        public long SettlementPrice { get; set; }
        public string SettlementPriceString { get; set; }
        /// <summary>
        /// SimChange is an int although SimPrice and Change are longs. Assigning a long change to
        /// it needs a cast, which truncates values outside the int range.
        /// </summary>
        public int SimChange { get; set; }
        public string SimChangePercentString { get; set; }
        public string SimChangeString { get; set; }
        public long SimPrice { get; set; }
        public string SimPriceString { get; set; }
        public long SimVolume { get; set; }
        public long StrikePrice { get; set; }
        /// <summary>
        /// Symbol and SymbolType are the only members a constructor sets. TradeSymbol, Underlying
        /// and RongDuanSymbol are separate strings that stay null until assigned.
        /// </summary>
        public string Symbol { get; set; }
        public SymbolType SymbolType { get; set; }
        public long TickSize { get; set; }
        public string TickSizeString { get; set; }
        /// <summary>
        /// TotalAskCount, TotalAskVolume, TotalBidCount and TotalBidVolume are stored on their own,
        /// not summed from the ladder volumes, and as ints they stop at 2,147,483,647.
        /// </summary>
        public int TotalAskCount { get; set; }
        public int TotalAskVolume { get; set; }
        public int TotalBidCount { get; set; }
        public int TotalBidVolume { get; set; }
        public int TradeDate { get; set; }
        public string TradeDateString { get; set; }
        public int TradeQuantity { get; set; }
        public long TradeStatus { get; set; }
        public string TradeStatusString { get; set; }
        public string TradeSymbol { get; set; }
        public long TradeVolume { get; set; }
        public string TradeVolumeString { get; set; }
        /// <summary>
        /// The curb window is held as two strings plus an int countdown. None of the three is
        /// derived from the others, so a caller that moves the window must also reset the
        /// countdown.
        /// </summary>
        public int TradingCurbCountDown { get; set; }
        public string TradingCurbEndTime { get; set; }
        public string TradingCurbStartTime { get; set; }
        public int TradingDate { get; set; }
        public long TradingPrice { get; set; }
        public string TradingPriceString { get; set; }
        public string Underlying { get; set; }
        public long UpperLimitPrice { get; set; }
        public string UpperLimitPriceString { get; set; }
        public long UsedMargin { get; set; }
        public string UsedMarginString { get; set; }
        public long Volume { get; set; }
        /// <summary>
        /// The Y-prefixed members are independent of their unprefixed counterparts. Nothing here
        /// copies ClosingPrice, OpenInterest, TradeDate or TradeVolume into them.
        /// </summary>
        public long YClosedPrice { get; set; }
        public string YClosedPriceString { get; set; }
        public int YOpenInterest { get; set; }
        public string YTradeDate { get; set; }
        public long YTradeVolume { get; set; }
        public string YTradeVolumeString { get; set; }

        /// <summary>
        /// Leaves every member at its default, so serializers and object initializers can create
        /// the instance and fill it property by property.
        /// </summary>
        public QuoteData()
        {
        }

        /// <summary>
        /// Sets only the identity pair. For example, new QuoteData("X", t) has Symbol "X" and
        /// SymbolType t but TradingPrice 0 and TradingPriceString null, so a zero price cannot be
        /// told apart from one that was never set.
        /// </summary>
        public QuoteData(string symbol, SymbolType symbolType)
        {
            Symbol = symbol;
            SymbolType = symbolType;
        }
    }

    /// <summary>
    /// Holds per-symbol Greeks and volatility figures. Most values are longs with String twins. The
    /// rank, percentile and SD members, such as IV_Rank, CSkew_Percentile and Spread_Rank, are
    /// decimals with no String member, and so are counts like OI, PreOI, UndOI and UndVol.
    /// </summary>
    public class GreeksData
    {
        public long ATMCIV { get; set; }
        public string ATMCIVString { get; set; }
        public long ATMPIV { get; set; }
        public string ATMPIVString { get; set; }
        /// <summary>
        /// ATV has one long but several text forms: ATVString, ATVDollarString and the changed and
        /// percent strings. It also has a separate ATVChanged long, and none of these is derived
        /// from ATV here.
        /// </summary>
        public long ATV { get; set; }
        public long ATVChanged { get; set; }
        public string ATVChangedPercentString { get; set; }
        public string ATVChangedString { get; set; }
        public string ATVDollarChangedPercentString { get; set; }
        public string ATVDollarChangedString { get; set; }
        public string ATVDollarString { get; set; }
        public string ATVString { get; set; }
        public long Ask { get; set; }
        public string AskString { get; set; }
        public long BER { get; set; }
        public string BERString { get; set; }
        /// <summary>
        /// BIV has a single long value but five String members, BIVString and BIV2String through
        /// BIV5String, so only the first has a numeric form here. SIV follows the same layout.
        /// </summary>
        public long BIV { get; set; }
        public string BIV2String { get; set; }
        public string BIV3String { get; set; }
        public string BIV4String { get; set; }
        public string BIV5String { get; set; }
        public string BIVString { get; set; }
        public long BTV { get; set; }
        public string BTVString { get; set; }
        public long Bid { get; set; }
        public string BidString { get; set; }
        /// <summary>
        /// The C0_ and E0_ groups repeat many unprefixed names, such as Delta, Gamma, ImpVol, CSkew
        /// and PSkew, as separate fields. Nothing here copies between the groups, and E0_ has a
        /// Vomma pair that C0_ does not.
        /// </summary>
        public long C0_CIV10D { get; set; }
        public string C0_CIV10DString { get; set; }
        public long C0_CIV25D { get; set; }
        public string C0_CIV25DString { get; set; }
        public long C0_CSkew { get; set; }
        public string C0_CSkewString { get; set; }
        public long C0_CallD { get; set; }
        public string C0_CallDString { get; set; }
        public long C0_Charm { get; set; }
        public string C0_CharmString { get; set; }
        public long C0_Delta { get; set; }
        public string C0_DeltaString { get; set; }
        public long C0_FCIV25 { get; set; }
        public string C0_FCIV25String { get; set; }
        public long C0_FIV { get; set; }
        public string C0_FIVString { get; set; }
        public long C0_FPIV25 { get; set; }
        public string C0_FPIV25String { get; set; }
        public long C0_Gamma { get; set; }
        public string C0_GammaString { get; set; }
        public long C0_ImpVol { get; set; }
        public string C0_ImpVolString { get; set; }
        public long C0_PIV10D { get; set; }
        public string C0_PIV10DString { get; set; }
        public long C0_PIV25D { get; set; }
        public string C0_PIV25DString { get; set; }
        public long C0_PSkew { get; set; }
        public string C0_PSkewString { get; set; }
        public long C0_PreImpVol { get; set; }
        public string C0_PreImpVolString { get; set; }
        public long C0_PutD { get; set; }
        public string C0_PutDString { get; set; }
        public long C0_RCTR { get; set; }
        public string C0_RCTRString { get; set; }
        public long C0_RPTR { get; set; }
        public string C0_RPTRString { get; set; }
        public long C0_Rho { get; set; }
        public string C0_RhoString { get; set; }
        public long C0_Speed { get; set; }
        public string C0_SpeedString { get; set; }
        public long C0_Theta { get; set; }
        public string C0_ThetaString { get; set; }
        public long C0_Vanna { get; set; }
        public string C0_VannaString { get; set; }
        public long C0_Vega { get; set; }
        public string C0_VegaString { get; set; }
        public long C0_Volatility { get; set; }
        public string C0_VolatilityString { get; set; }
        public long C0_Zomma { get; set; }
        public string C0_ZommaString { get; set; }
        public long CDTime { get; set; }
        public string CDTimeString { get; set; }
        public long CIIV1 { get; set; }
        public string CIIV1String { get; set; }
        public long CIIV2 { get; set; }
        public string CIIV2String { get; set; }
        public long CIIV3 { get; set; }
        public string CIIV3String { get; set; }
        public long CIV10D { get; set; }
        public string CIV10DString { get; set; }
        public long CIV25D { get; set; }
        public string CIV25DString { get; set; }
        /// <summary>
        /// CKUpCnt, CKDnCnt, PKUpCnt and PKDnCnt and their Vol forms are longs, but the unprefixed
        /// KUpCnt, KDnCnt, KUpVol and KDnVol are decimals. Copying between them needs an explicit
        /// conversion.
        /// </summary>
        public long CKDnCnt { get; set; }
        public long CKDnVol { get; set; }
        public long CKUpCnt { get; set; }
        public long CKUpVol { get; set; }
        public long CPIV { get; set; }
        public string CPIVString { get; set; }
        public long CRIV1 { get; set; }
        public string CRIV1String { get; set; }
        public long CRIV2 { get; set; }
        public string CRIV2String { get; set; }
        /// <summary>
        /// CSkew carries its change only as text (CSkewChangeString and CSkewChangePercentString),
        /// plus Open, High and Low snapshots. None of these is recomputed when CSkew changes.
        /// PSkew, FIV, ImpVol and Volatility keep their change figures the same way.
        /// </summary>
        public long CSkew { get; set; }
        public string CSkewChangePercentString { get; set; }
        public string CSkewChangeString { get; set; }
        public string CSkewString { get; set; }
        public long CSkew_High { get; set; }
        public string CSkew_HighString { get; set; }
        public long CSkew_Low { get; set; }
        public string CSkew_LowString { get; set; }
        public long CSkew_Open { get; set; }
        public string CSkew_OpenString { get; set; }
        public decimal CSkew_Percentile { get; set; }
        public decimal CSkew_Rank { get; set; }
        public long CTR { get; set; }
        public string CTRString { get; set; }
        public int CalendarDays { get; set; }
        public long CallD { get; set; }
        public string CallDString { get; set; }
        public long CallOI { get; set; }
        public long CallVol { get; set; }
        public long Charm { get; set; }
        public string CharmString { get; set; }
        public bool Clear { get; set; }
        /// <summary>
        /// The D10 and D25 straddle and TV members are stored per side, C and P. No total or
        /// average across the sides is kept here.
        /// </summary>
        public long D10CStraddle { get; set; }
        public string D10CStraddleString { get; set; }
        public long D10CTV { get; set; }
        public string D10CTVString { get; set; }
        public long D10PStraddle { get; set; }
        public string D10PStraddleString { get; set; }
        public long D10PTV { get; set; }
        public string D10PTVString { get; set; }
        public long D25CStraddle { get; set; }
        public string D25CStraddleString { get; set; }
        public long D25CTV { get; set; }
        public string D25CTVString { get; set; }
        public long D25PStraddle { get; set; }
        public string D25PStraddleString { get; set; }
        public long D25PTV { get; set; }
        public string D25PTVString { get; set; }
        /// <summary>
        /// DSpeed is a decimal although Speed is a long, so neither can be assigned to the other
        /// without a conversion.
        /// </summary>
        public decimal DSpeed { get; set; }
        public string DSpeedString { get; set; }
        public long DTime { get; set; }
        public string DTimeString { get; set; }
        public long Delta { get; set; }
        public string DeltaString { get; set; }
        public long E0_CIV10D { get; set; }
        public string E0_CIV10DString { get; set; }
        public long E0_CIV25D { get; set; }
        public string E0_CIV25DString { get; set; }
        public long E0_CSkew { get; set; }
        public string E0_CSkewString { get; set; }
        public long E0_CallD { get; set; }
        public string E0_CallDString { get; set; }
        public long E0_Charm { get; set; }
        public string E0_CharmString { get; set; }
        public long E0_Delta { get; set; }
        public string E0_DeltaString { get; set; }
        public long E0_FCIV25 { get; set; }
        public string E0_FCIV25String { get; set; }
        public long E0_FIV { get; set; }
        public string E0_FIVString { get; set; }
        public long E0_FPIV25 { get; set; }
        public string E0_FPIV25String { get; set; }
        public long E0_Gamma { get; set; }
        public string E0_GammaString { get; set; }
        public long E0_ImpVol { get; set; }
        public string E0_ImpVolString { get; set; }
        public long E0_PIV10D { get; set; }
        public string E0_PIV10DString { get; set; }
        public long E0_PIV25D { get; set; }
        public string E0_PIV25DString { get; set; }
        public long E0_PSkew { get; set; }
        public string E0_PSkewString { get; set; }
        public long E0_PreImpVol { get; set; }
        public string E0_PreImpVolString { get; set; }
        public long E0_PutD { get; set; }
        public string E0_PutDString { get; set; }
        public long E0_RCTR { get; set; }
        public string E0_RCTRString { get; set; }
        public long E0_RPTR { get; set; }
        public string E0_RPTRString { get; set; }
        public long E0_Rho { get; set; }
        public string E0_RhoString { get; set; }
        public long E0_Speed { get; set; }
        public string E0_SpeedString { get; set; }
        public long E0_Theta { get; set; }
        public string E0_ThetaString { get; set; }
        public long E0_Vanna { get; set; }
        public string E0_VannaString { get; set; }
        public long E0_Vega { get; set; }
        public string E0_VegaString { get; set; }
        public long E0_Volatility { get; set; }
        public string E0_VolatilityString { get; set; }
        public long E0_Vomma { get; set; }
        public string E0_VommaString { get; set; }
        public long E0_Zomma { get; set; }
        public string E0_ZommaString { get; set; }
        public int EndDate { get; set; }
        public long EvaVol { get; set; }
        public string EvaVolString { get; set; }
        public long ExtVal { get; set; }
        public string ExtValString { get; set; }
        public long FCIV25 { get; set; }
        public string FCIV25String { get; set; }
        public long FIV { get; set; }
        public string FIVChangePercentString { get; set; }
        public string FIVChangeString { get; set; }
        public string FIVString { get; set; }
        public long FPIV25 { get; set; }
        public string FPIV25String { get; set; }
        public long Gamma { get; set; }
        public string GammaString { get; set; }
        public string GreeksType { get; set; }
        /// <summary>
        /// The HV_W members with suffixes 4, 8, 13, 26 and 52 are separate fields rather than a
        /// keyed collection. Adding another span means adding another long and String pair.
        /// </summary>
        public long HV_W13 { get; set; }
        public string HV_W13String { get; set; }
        public long HV_W26 { get; set; }
        public string HV_W26String { get; set; }
        public long HV_W4 { get; set; }
        public string HV_W4String { get; set; }
        public long HV_W52 { get; set; }
        public string HV_W52String { get; set; }
        public long HV_W8 { get; set; }
        public string HV_W8String { get; set; }
        /// <summary>
        /// The IV_ statistics pair long Open, High, Low and AVG values with an int IV_Count and
        /// decimal IV_Percentile, IV_Rank and IV_SD. None is derived here, so a caller that updates
        /// one must update the others.
        /// </summary>
        public long IV_AVG { get; set; }
        public string IV_AVGString { get; set; }
        public int IV_Count { get; set; }
        public long IV_High { get; set; }
        public string IV_HighString { get; set; }
        public long IV_Low { get; set; }
        public string IV_LowString { get; set; }
        public long IV_Open { get; set; }
        public string IV_OpenString { get; set; }
        public decimal IV_Percentile { get; set; }
        public decimal IV_Rank { get; set; }
        public decimal IV_SD { get; set; }
        public long ImpVol { get; set; }
        public string ImpVolChangePercentString { get; set; }
        public string ImpVolChangeString { get; set; }
        public string ImpVolString { get; set; }
        /// <summary>
        /// IndexString and IndexVal start empty, not null, and are separate dictionaries, so a key
        /// can exist in one and be missing from the other. Both use the default ordinal,
        /// case-sensitive comparer, and reading a missing key through the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> IndexString { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, decimal> IndexVal { get; set; } = new Dictionary<string, decimal>();
        public long IntVal { get; set; }
        public string IntValString { get; set; }
        public decimal KDnCnt { get; set; }
        public decimal KDnVol { get; set; }
        public decimal KUpCnt { get; set; }
        public decimal KUpVol { get; set; }
        public long LR { get; set; }
        public string LRString { get; set; }
        public decimal Last { get; set; }
        public long MIV { get; set; }
        public string MIVString { get; set; }
        public decimal Margin { get; set; }
        public string MarginString { get; set; }
        public long MidPrice { get; set; }
        public string MidPriceString { get; set; }
        public decimal OI { get; set; }
        public long OPR { get; set; }
        public string OPRString { get; set; }
        public int OpenDate { get; set; }
        public long PIIV1 { get; set; }
        public string PIIV1String { get; set; }
        public long PIIV2 { get; set; }
        public string PIIV2String { get; set; }
        public long PIIV3 { get; set; }
        public string PIIV3String { get; set; }
        public long PIV10D { get; set; }
        public string PIV10DString { get; set; }
        public long PIV25D { get; set; }
        public string PIV25DString { get; set; }
        public long PKDnCnt { get; set; }
        public long PKDnVol { get; set; }
        public long PKUpCnt { get; set; }
        public long PKUpVol { get; set; }
        public long PRIV1 { get; set; }
        public string PRIV1String { get; set; }
        public long PRIV2 { get; set; }
        public string PRIV2String { get; set; }
        public long PSkew { get; set; }
        public string PSkewChangePercentString { get; set; }
        public string PSkewChangeString { get; set; }
        public string PSkewString { get; set; }
        public long PSkew_High { get; set; }
        public string PSkew_HighString { get; set; }
        public long PSkew_Low { get; set; }
        public string PSkew_LowString { get; set; }
        public long PSkew_Open { get; set; }
        public string PSkew_OpenString { get; set; }
        public decimal PSkew_Percentile { get; set; }
        public decimal PSkew_Rank { get; set; }
        public long PTR { get; set; }
        public string PTRString { get; set; }
        public long PreImpVol { get; set; }
        public string PreImpVolString { get; set; }
        public decimal PreOI { get; set; }
        public long PreVolatility { get; set; }
        public string PreVolatilityString { get; set; }
        public string PreciseTime { get; set; }
        public long PutD { get; set; }
        public string PutDString { get; set; }
        public long PutOI { get; set; }
        public long PutVol { get; set; }
        public long RCTR { get; set; }
        public string RCTRString { get; set; }
        public long ROI { get; set; }
        public string ROIString { get; set; }
        public long RPTR { get; set; }
        public string RPTRString { get; set; }
        public long RealLR { get; set; }
        public string RealLRString { get; set; }
        public long Rho { get; set; }
        public string RhoString { get; set; }
        public long SIV { get; set; }
        public string SIV2String { get; set; }
        public string SIV3String { get; set; }
        public string SIV4String { get; set; }
        public string SIV5String { get; set; }
        public string SIVString { get; set; }
        public long STV { get; set; }
        public string STVString { get; set; }
        public long SkewDelta { get; set; }
        public string SkewDeltaString { get; set; }
        public long Speed { get; set; }
        public string SpeedString { get; set; }
        public decimal Spread_Percentile { get; set; }
        public decimal Spread_Rank { get; set; }
        /// <summary>
        /// Straddle has StraddleChange as a long, but its dollar figures, StraddleDollarString and
        /// the dollar change strings, exist only as text. StraddleStrike and StraddleWeight are
        /// decimals.
        /// </summary>
        public long Straddle { get; set; }
        public long StraddleChange { get; set; }
        public string StraddleChangePercentString { get; set; }
        public string StraddleChangeString { get; set; }
        public string StraddleDollarChangePercentString { get; set; }
        public string StraddleDollarChangeString { get; set; }
        public string StraddleDollarString { get; set; }
        public decimal StraddleStrike { get; set; }
        public string StraddleStrikeString { get; set; }
        public string StraddleString { get; set; }
        public decimal StraddleWeight { get; set; }
        public string Symbol { get; set; }
        public long TDTime { get; set; }
        public string TDTimeString { get; set; }
        public int TDate { get; set; }
        public decimal TDate2 { get; set; }
        public long TV { get; set; }
        public string TVString { get; set; }
        public decimal TheoVal { get; set; }
        public string TheoryString { get; set; }
        public long Theta { get; set; }
        public string ThetaString { get; set; }
        public int TradingDate { get; set; }
        public int TradingDay { get; set; }
        public int TradingHours { get; set; }
        public decimal UndOI { get; set; }
        public decimal UndVol { get; set; }
        public decimal UnderlyingAsset { get; set; }
        public long UserVol { get; set; }
        public string UserVolString { get; set; }
        /// <summary>
        /// VIX is a long like most figures here, but VIX1 and VIX2 are decimals.
        /// </summary>
        public long VIX { get; set; }
        public decimal VIX1 { get; set; }
        public decimal VIX2 { get; set; }
        public long Vanna { get; set; }
        public string VannaString { get; set; }
        public long Vega { get; set; }
        public string VegaString { get; set; }
        public decimal Vol { get; set; }
        public long Volatility { get; set; }
        public string VolatilityChangePercentString { get; set; }
        public string VolatilityChangeString { get; set; }
        public string VolatilityString { get; set; }
        public long Vomma { get; set; }
        public string VommaString { get; set; }
        /// <summary>
        /// The Y-prefixed members, such as YATV, YCSkew and YCallOI, are stored separately from
        /// their unprefixed names and are never filled from them inside this class.
        /// </summary>
        public long YATV { get; set; }
        public string YATVDollarString { get; set; }
        public string YATVString { get; set; }
        public long YCIV10D { get; set; }
        public string YCIV10DString { get; set; }
        public long YCIV25D { get; set; }
        public string YCIV25DString { get; set; }
        public long YCSkew { get; set; }
        public string YCSkewString { get; set; }
        public long YCTR { get; set; }
        public string YCTRString { get; set; }
        public long YCallD { get; set; }
        public string YCallDString { get; set; }
        public long YCallOI { get; set; }
        public long YCallVol { get; set; }
        public long YCloseImpVol { get; set; }
        public string YCloseImpVolString { get; set; }
        public long YFCIV25 { get; set; }
        public string YFCIV25String { get; set; }
        public long YFIV { get; set; }
        public string YFIVString { get; set; }
        public long YFPIV25 { get; set; }
        public string YFPIV25String { get; set; }
        public long YPIV10D { get; set; }
        public string YPIV10DString { get; set; }
        public long YPIV25D { get; set; }
        public string YPIV25DString { get; set; }
        public long YPSkew { get; set; }
        public string YPSkewString { get; set; }
        public long YPTR { get; set; }
        public string YPTRString { get; set; }
        public long YPutD { get; set; }
        public string YPutDString { get; set; }
        public long YPutOI { get; set; }
        public long YPutVol { get; set; }
        public long YRCTR { get; set; }
        public string YRCTRString { get; set; }
        public long YRPTR { get; set; }
        public string YRPTRString { get; set; }
        public long YStraddle { get; set; }
        public string YStraddleDollarString { get; set; }
        public string YStraddleString { get; set; }
        public long YTV { get; set; }
        public string YTVString { get; set; }
        public long Zomma { get; set; }
        public string ZommaString { get; set; }

        /// <summary>
        /// Builds an empty instance. Field initializers still run, so IndexString and IndexVal are
        /// empty dictionaries rather than null.
        /// </summary>
        public GreeksData()
        {
        }

        /// <summary>
        /// Sets only Symbol. The dictionaries are created as they are with the parameterless
        /// constructor, and every figure stays 0 with null text.
        /// </summary>
        public GreeksData(string symbol)
        {
            Symbol = symbol;
        }
    }

    /// <summary>
    /// Holds ten numbered slots per family (GVX, HV, HV_EWMA, HV_YZ, Price, RTHV and RTRV), each a
    /// long with a String twin, plus Date, Time and identity strings. The slots are separate
    /// properties, so code that walks them by number must name each one, and unfilled slots read as
    /// 0 and null.
    /// </summary>
    public class UserDefineData
    {
        public int Date { get; set; }
        public long GVX1 { get; set; }
        public long GVX10 { get; set; }
        public string GVX10String { get; set; }
        public string GVX1String { get; set; }
        public long GVX2 { get; set; }
        public string GVX2String { get; set; }
        public long GVX3 { get; set; }
        public string GVX3String { get; set; }
        public long GVX4 { get; set; }
        public string GVX4String { get; set; }
        public long GVX5 { get; set; }
        public string GVX5String { get; set; }
        public long GVX6 { get; set; }
        public string GVX6String { get; set; }
        public long GVX7 { get; set; }
        public string GVX7String { get; set; }
        public long GVX8 { get; set; }
        public string GVX8String { get; set; }
        public long GVX9 { get; set; }
        public string GVX9String { get; set; }
        public long HV1 { get; set; }
        public long HV10 { get; set; }
        public string HV10String { get; set; }
        public string HV1String { get; set; }
        public long HV2 { get; set; }
        public string HV2String { get; set; }
        public long HV3 { get; set; }
        public string HV3String { get; set; }
        public long HV4 { get; set; }
        public string HV4String { get; set; }
        public long HV5 { get; set; }
        public string HV5String { get; set; }
        public long HV6 { get; set; }
        public string HV6String { get; set; }
        public long HV7 { get; set; }
        public string HV7String { get; set; }
        public long HV8 { get; set; }
        public string HV8String { get; set; }
        public long HV9 { get; set; }
        public string HV9String { get; set; }
        public long HV_EWMA1 { get; set; }
        public long HV_EWMA10 { get; set; }
        public string HV_EWMA10String { get; set; }
        public string HV_EWMA1String { get; set; }
        public long HV_EWMA2 { get; set; }
        public string HV_EWMA2String { get; set; }
        public long HV_EWMA3 { get; set; }
        public string HV_EWMA3String { get; set; }
        public long HV_EWMA4 { get; set; }
        public string HV_EWMA4String { get; set; }
        public long HV_EWMA5 { get; set; }
        public string HV_EWMA5String { get; set; }
        public long HV_EWMA6 { get; set; }
        public string HV_EWMA6String { get; set; }
        public long HV_EWMA7 { get; set; }
        public string HV_EWMA7String { get; set; }
        public long HV_EWMA8 { get; set; }
        public string HV_EWMA8String { get; set; }
        public long HV_EWMA9 { get; set; }
        public string HV_EWMA9String { get; set; }
        public long HV_YZ1 { get; set; }
        public long HV_YZ10 { get; set; }
        public string HV_YZ10String { get; set; }
        public string HV_YZ1String { get; set; }
        public long HV_YZ2 { get; set; }
        public string HV_YZ2String { get; set; }
        public long HV_YZ3 { get; set; }
        public string HV_YZ3String { get; set; }
        public long HV_YZ4 { get; set; }
        public string HV_YZ4String { get; set; }
        public long HV_YZ5 { get; set; }
        public string HV_YZ5String { get; set; }
        public long HV_YZ6 { get; set; }
        public string HV_YZ6String { get; set; }
        public long HV_YZ7 { get; set; }
        public string HV_YZ7String { get; set; }
        public long HV_YZ8 { get; set; }
        public string HV_YZ8String { get; set; }
        public long HV_YZ9 { get; set; }
        public string HV_YZ9String { get; set; }
        public long Price1 { get; set; }
        public long Price10 { get; set; }
        public string Price10String { get; set; }
        public string Price1String { get; set; }
        public long Price2 { get; set; }
        public string Price2String { get; set; }
        public long Price3 { get; set; }
        public string Price3String { get; set; }
        public long Price4 { get; set; }
        public string Price4String { get; set; }
        public long Price5 { get; set; }
        public string Price5String { get; set; }
        public long Price6 { get; set; }
        public string Price6String { get; set; }
        public long Price7 { get; set; }
        public string Price7String { get; set; }
        public long Price8 { get; set; }
        public string Price8String { get; set; }
        public long Price9 { get; set; }
        public string Price9String { get; set; }
        public long RTHV1 { get; set; }
        public long RTHV10 { get; set; }
        public string RTHV10String { get; set; }
        public string RTHV1String { get; set; }
        public long RTHV2 { get; set; }
        public string RTHV2String { get; set; }
        public long RTHV3 { get; set; }
        public string RTHV3String { get; set; }
        public long RTHV4 { get; set; }
        public string RTHV4String { get; set; }
        public long RTHV5 { get; set; }
        public string RTHV5String { get; set; }
        public long RTHV6 { get; set; }
        public string RTHV6String { get; set; }
        public long RTHV7 { get; set; }
        public string RTHV7String { get; set; }
        public long RTHV8 { get; set; }
        public string RTHV8String { get; set; }
        public long RTHV9 { get; set; }
        public string RTHV9String { get; set; }
        public long RTRV1 { get; set; }
        public long RTRV10 { get; set; }
        public string RTRV10String { get; set; }
        public string RTRV1String { get; set; }
        public long RTRV2 { get; set; }
        public string RTRV2String { get; set; }
        public long RTRV3 { get; set; }
        public string RTRV3String { get; set; }
        public long RTRV4 { get; set; }
        public string RTRV4String { get; set; }
        public long RTRV5 { get; set; }
        public string RTRV5String { get; set; }
        public long RTRV6 { get; set; }
        public string RTRV6String { get; set; }
        public long RTRV7 { get; set; }
        public string RTRV7String { get; set; }
        public long RTRV8 { get; set; }
        public string RTRV8String { get; set; }
        public long RTRV9 { get; set; }
        public string RTRV9String { get; set; }
        /// <summary>
        /// Symbol, TargetSymbol, ContractID and ContractMonth are four independent strings. Nothing
        /// here ties ContractID or ContractMonth to Symbol.
        /// </summary>
        public string Symbol { get; set; }
        public string TargetSymbol { get; set; }
        public int Time { get; set; }
        public string ContractID { get; set; }
        public string ContractMonth { get; set; }

        public UserDefineData()
        {
        }

        /// <summary>
        /// Sets only ContractID and ContractMonth. Symbol and TargetSymbol read null, and every
        /// slot reads 0, until they are assigned.
        /// </summary>
        public UserDefineData(string contractID, string contractMonth)
        {
            ContractID = contractID;
            ContractMonth = contractMonth;
        }
    }

    /// <summary>
    /// Holds a volatility snapshot for one Symbol at a Date and Time. It shares many member names
    /// with SecGreeksData and HistoryTickData but not always their types. Here CallD, PutD, IVOut
    /// and Close are decimals, while SecGreeksData holds CallD, PutD and IVOut as longs, so copying
    /// between the classes needs explicit conversions.
    /// </summary>
    public class VolData
    {
        public long ATV { get; set; }
        public string ATVDollarString { get; set; }
        public string ATVString { get; set; }
        public long BIV { get; set; }
        public string BIVString { get; set; }
        public long CIIV1 { get; set; }
        public string CIIV1String { get; set; }
        public long CIIV2 { get; set; }
        public string CIIV2String { get; set; }
        public long CIIV3 { get; set; }
        public string CIIV3String { get; set; }
        public long CIV10D { get; set; }
        public string CIV10DString { get; set; }
        public long CIV25D { get; set; }
        public string CIV25DString { get; set; }
        public long CRIV1 { get; set; }
        public string CRIV1String { get; set; }
        public long CRIV2 { get; set; }
        public string CRIV2String { get; set; }
        public long CSkew { get; set; }
        public string CSkewString { get; set; }
        public decimal CSkew_Percentile { get; set; }
        public long CTR { get; set; }
        public string CTRString { get; set; }
        public decimal CallD { get; set; }
        public string CallDString { get; set; }
        public long CallOI { get; set; }
        public long CallVol { get; set; }
        public decimal Close { get; set; }
        public string CloseString { get; set; }
        public long D10CStraddle { get; set; }
        public string D10CStraddleString { get; set; }
        public long D10CTV { get; set; }
        public string D10CTVString { get; set; }
        public long D10PStraddle { get; set; }
        public string D10PStraddleString { get; set; }
        public long D10PTV { get; set; }
        public string D10PTVString { get; set; }
        public long D25CStraddle { get; set; }
        public string D25CStraddleString { get; set; }
        public long D25CTV { get; set; }
        public string D25CTVString { get; set; }
        public long D25FCIV { get; set; }
        public string D25FCIVString { get; set; }
        public long D25FPIV { get; set; }
        public string D25FPIVString { get; set; }
        public long D25PStraddle { get; set; }
        public string D25PStraddleString { get; set; }
        public long D25PTV { get; set; }
        public string D25PTVString { get; set; }
        public int Date { get; set; }
        public long FIV { get; set; }
        public string FIVString { get; set; }
        /// <summary>
        /// IV and IVOut are separate decimals with their own String members. Neither is computed
        /// from the other.
        /// </summary>
        public decimal IV { get; set; }
        public decimal IVOut { get; set; }
        public string IVOutString { get; set; }
        public string IVString { get; set; }
        public decimal IV_Percentile { get; set; }
        /// <summary>
        /// IsLast and ItemIndex are plain settable fields. Nothing here sets IsLast on the final
        /// item or keeps ItemIndex unique or sequential. ItemIndex is an int here but a long in the
        /// bar and match classes.
        /// </summary>
        public bool IsLast { get; set; }
        public int ItemIndex { get; set; }
        public long MIV { get; set; }
        public string MIVString { get; set; }
        /// <summary>
        /// PCOIRatio and PCVolRatio are stored decimals, not computed from the OI and Vol counts
        /// beside them. After those counts change, the ratios keep their old values.
        /// </summary>
        public decimal PCOIRatio { get; set; }
        public decimal PCVolRatio { get; set; }
        public long PIIV1 { get; set; }
        public string PIIV1String { get; set; }
        public long PIIV2 { get; set; }
        public string PIIV2String { get; set; }
        public long PIIV3 { get; set; }
        public string PIIV3String { get; set; }
        public long PIV10D { get; set; }
        public string PIV10DString { get; set; }
        public long PIV25D { get; set; }
        public string PIV25DString { get; set; }
        public long PRIV1 { get; set; }
        public string PRIV1String { get; set; }
        public long PRIV2 { get; set; }
        public string PRIV2String { get; set; }
        public long PSkew { get; set; }
        public string PSkewString { get; set; }
        public decimal PSkew_Percentile { get; set; }
        public long PTR { get; set; }
        public string PTRString { get; set; }
        public decimal PutD { get; set; }
        public string PutDString { get; set; }
        public long PutOI { get; set; }
        public long PutVol { get; set; }
        public long RCTR { get; set; }
        public string RCTRString { get; set; }
        public long RPTR { get; set; }
        public string RPTRString { get; set; }
        public long SIV { get; set; }
        public string SIVString { get; set; }
        public decimal Spread_Percentile { get; set; }
        public long Straddle { get; set; }
        public string StraddleDollarString { get; set; }
        public string StraddleString { get; set; }
        public string Symbol { get; set; }
        public int Time { get; set; }
    }

    /// <summary>
    /// Holds the same kind of figures as VolData, keyed by Symbol, Date and Time. Here CallD, PutD
    /// and IVOut are longs, and there is a Volatility pair that VolData lacks. There are no IV,
    /// Close, open-interest, volume or ratio members.
    /// </summary>
    public class SecGreeksData
    {
        public long ATV { get; set; }
        public string ATVDollarString { get; set; }
        public string ATVString { get; set; }
        public long BIV { get; set; }
        public string BIVString { get; set; }
        public long CIIV1 { get; set; }
        public string CIIV1String { get; set; }
        public long CIIV2 { get; set; }
        public string CIIV2String { get; set; }
        public long CIIV3 { get; set; }
        public string CIIV3String { get; set; }
        public long CIV10D { get; set; }
        public string CIV10DString { get; set; }
        public long CIV25D { get; set; }
        public string CIV25DString { get; set; }
        public long CRIV1 { get; set; }
        public string CRIV1String { get; set; }
        public long CRIV2 { get; set; }
        public string CRIV2String { get; set; }
        public long CSkew { get; set; }
        public string CSkewString { get; set; }
        public decimal CSkew_Percentile { get; set; }
        public long CTR { get; set; }
        public string CTRString { get; set; }
        public long CallD { get; set; }
        public string CallDString { get; set; }
        public long D10CStraddle { get; set; }
        public string D10CStraddleString { get; set; }
        public long D10CTV { get; set; }
        public string D10CTVString { get; set; }
        public long D10PStraddle { get; set; }
        public string D10PStraddleString { get; set; }
        public long D10PTV { get; set; }
        public string D10PTVString { get; set; }
        public long D25CStraddle { get; set; }
        public string D25CStraddleString { get; set; }
        public long D25CTV { get; set; }
        public string D25CTVString { get; set; }
        public long D25FCIV { get; set; }
        public string D25FCIVString { get; set; }
        public long D25FPIV { get; set; }
        public string D25FPIVString { get; set; }
        public long D25PStraddle { get; set; }
        public string D25PStraddleString { get; set; }
        public long D25PTV { get; set; }
        public string D25PTVString { get; set; }
        public int Date { get; set; }
        public long FIV { get; set; }
        public string FIVString { get; set; }
        public long IVOut { get; set; }
        public string IVOutString { get; set; }
        public decimal IV_Percentile { get; set; }
        /// <summary>
        /// Unlike VolData, this class has IsLast but no ItemIndex, so an instance carries no
        /// position number of its own.
        /// </summary>
        public bool IsLast { get; set; }
        public long MIV { get; set; }
        public string MIVString { get; set; }
        public long PIIV1 { get; set; }
        public string PIIV1String { get; set; }
        public long PIIV2 { get; set; }
        public string PIIV2String { get; set; }
        public long PIIV3 { get; set; }
        public string PIIV3String { get; set; }
        public long PIV10D { get; set; }
        public string PIV10DString { get; set; }
        public long PIV25D { get; set; }
        public string PIV25DString { get; set; }
        public long PRIV1 { get; set; }
        public string PRIV1String { get; set; }
        public long PRIV2 { get; set; }
        public string PRIV2String { get; set; }
        public long PSkew { get; set; }
        public string PSkewString { get; set; }
        public decimal PSkew_Percentile { get; set; }
        public long PTR { get; set; }
        public string PTRString { get; set; }
        public long PutD { get; set; }
        public string PutDString { get; set; }
        public long RCTR { get; set; }
        public string RCTRString { get; set; }
        public long RPTR { get; set; }
        public string RPTRString { get; set; }
        public long SIV { get; set; }
        public string SIVString { get; set; }
        public decimal Spread_Percentile { get; set; }
        public long Straddle { get; set; }
        public string StraddleDollarString { get; set; }
        public string StraddleString { get; set; }
        public string Symbol { get; set; }
        public int Time { get; set; }
        public long Volatility { get; set; }
        public string VolatilityString { get; set; }
    }

    /// <summary>
    /// Extends ClassificationsGroupInfo with class-type lookups, an OriCode string and a
    /// SymbolType. ClassTypeDictionary and ClassTypeInfoHashSet both start empty and are filled
    /// separately, so an entry in one is not automatically in the other. The set's duplicate check
    /// follows whatever equality ClassTypeInfo defines.
    /// </summary>
    public class ExchangeInfo : ClassificationsGroupInfo
    {
        public Dictionary<string, ClassTypeInfo> ClassTypeDictionary { get; set; } = new Dictionary<string, ClassTypeInfo>();
        public HashSet<ClassTypeInfo> ClassTypeInfoHashSet { get; set; } = new HashSet<ClassTypeInfo>();
        public string OriCode { get; set; }
        public SymbolType SymbolType { get; set; }
        /// <summary>
        /// The exchange's display name, or its code when it has none.
        /// </summary>
        public string GetDisplayExchange()
        {
            // Name "" with Code "X" gives "X", and Name null gives Code as well. If Code is also
            // null the result is null, so callers that display it must handle that case.
            return string.IsNullOrEmpty(Name) ? Code : Name;
        }
    }

    /// <summary>
    /// Holds one page of symbol lookup results. TotalCount is stored separately from
    /// SymbolList.Count, so it can report more matches than this page holds. SymbolList starts
    /// empty, not null.
    /// </summary>
    public class SymbolLookupStruct
    {
        public int PageIndex { get; set; }
        public List<SymbolInfoBase> SymbolList { get; set; } = new List<SymbolInfoBase>();
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// Holds a historical tick of volatility figures. TradingPrice is a decimal with a String twin
    /// here, whereas QuoteData, MatchListData and SecData hold TradingPrice as a long. Moving a
    /// price between them needs a conversion.
    /// </summary>
    public class HistoryTickData
    {
        public long ATV { get; set; }
        public string ATVDollarString { get; set; }
        public string ATVString { get; set; }
        public long BIV { get; set; }
        public string BIVString { get; set; }
        public long CIIV1 { get; set; }
        public string CIIV1String { get; set; }
        public long CIIV2 { get; set; }
        public string CIIV2String { get; set; }
        public long CIIV3 { get; set; }
        public string CIIV3String { get; set; }
        public long CPIV { get; set; }
        public string CPIVString { get; set; }
        public long CRIV1 { get; set; }
        public string CRIV1String { get; set; }
        public long CRIV2 { get; set; }
        public string CRIV2String { get; set; }
        public long CallD { get; set; }
        public string CallDString { get; set; }
        public int Date { get; set; }
        public long Delta { get; set; }
        public string DeltaString { get; set; }
        public long IVOut { get; set; }
        public string IVOutString { get; set; }
        public bool IsLast { get; set; }
        public int ItemIndex { get; set; }
        public long MIV { get; set; }
        public string MIVString { get; set; }
        public long PIIV1 { get; set; }
        public string PIIV1String { get; set; }
        public long PIIV2 { get; set; }
        public string PIIV2String { get; set; }
        public long PIIV3 { get; set; }
        public string PIIV3String { get; set; }
        public long PRIV1 { get; set; }
        public string PRIV1String { get; set; }
        public long PRIV2 { get; set; }
        public string PRIV2String { get; set; }
        public long PreImpVol { get; set; }
        public string PreImpVolString { get; set; }
        public long PutD { get; set; }
        public string PutDString { get; set; }
        public long SIV { get; set; }
        public string SIVString { get; set; }
        public string Symbol { get; set; }
        public long TV { get; set; }
        public string TVString { get; set; }
        public int Time { get; set; }
        public decimal TradingPrice { get; set; }
        public string TradingPriceString { get; set; }
        public long Volatility { get; set; }
        public string VolatilityString { get; set; }
        public long YATV { get; set; }
        public string YATVString { get; set; }
        public long YTV { get; set; }
        public string YTVString { get; set; }
    }

    /// <summary>
    /// Holds one matched trade. Ask, Bid and TradingPrice are longs, Date and FilledTime are ints,
    /// TradeQuantity is an int, and ItemIndex and TradeVolume are longs.
    /// </summary>
    public class MatchListData
    {
        public long Ask { get; set; }
        public long Bid { get; set; }
        public int Date { get; set; }
        public int FilledTime { get; set; }
        public string Symbol { get; set; }
        public int TradeQuantity { get; set; }
        public long TradingPrice { get; set; }
        public string TradingPriceString { get; set; }
        /// <summary>
        /// Serializes every public property through Json.NET's JsonConvert with default settings.
        /// Null members, such as an unset TradingPriceString, are written as null rather than left
        /// out. ItemIndex and TradeVolume, though declared after this method, are included like the
        /// rest.
        /// </summary>
        public string SerializableToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public long ItemIndex { get; set; }
        public long TradeVolume { get; set; }

        /// <summary>
        /// Lets Json.NET and object initializers create an empty instance. When reading JSON back,
        /// Json.NET uses this public parameterless constructor and then sets properties by name.
        /// </summary>
        public MatchListData()
        {
        }

        /// <summary>
        /// Parameter order is not property order. Since ask, bid and tradingPrice are all longs,
        /// swapping two of them still compiles. tradeQuantity (an int) sits just before tradeVolume
        /// (a long). TradingPriceString is not set and stays null.
        /// </summary>
        public MatchListData(string symbol, long ask, long bid, long tradingPrice, int date, int filledTime, long itemIndex, int tradeQuantity, long tradeVolume)
        {
            Symbol = symbol;
            Ask = ask;
            Bid = bid;
            TradingPrice = tradingPrice;
            Date = date;
            FilledTime = filledTime;
            ItemIndex = itemIndex;
            TradeQuantity = tradeQuantity;
            TradeVolume = tradeVolume;
        }
    }

    /// <summary>
    /// Holds a minute bar on top of KDataBase, adding Symbol, TotalVolume, the up and down tick and
    /// volume counts, and a long ItemIndex. DayKData has the same member list.
    /// </summary>
    public class MinKData : KDataBase
    {
        public long TotalVolume { get; set; }
        public string Symbol { get; set; }
        public long DownTick { get; set; }
        public long DownVolume { get; set; }
        public long ItemIndex { get; set; }
        public long UpTick { get; set; }
        public long UpVolume { get; set; }

        public MinKData()
        {
        }

        /// <summary>
        /// Parameters after symbol run in alphabetical order, not open-high-low-close order. For
        /// example, ("X", 105, d, 0, 0, 110, 1, 100, 102, t, 0, 0, 0, 500) gives Close 105, High
        /// 110, ItemIndex 1, Low 100, Open 102 and Volume 500. Mixing up high and low still
        /// compiles. TotalVolume stays 0, IsLast stays false and every String member stays null.
        /// </summary>
        public MinKData(string symbol, long close, int date, long downTick, long downVolume, long high, long itemIndex, long low, long open, int time, int unchVolume, long upTick, long upVolume, long volume)
        {
            Symbol = symbol;
            Close = close;
            Date = date;
            DownTick = downTick;
            DownVolume = downVolume;
            High = high;
            ItemIndex = itemIndex;
            Low = low;
            Open = open;
            Time = time;
            UnchVolume = unchVolume;
            UpTick = upTick;
            UpVolume = upVolume;
            Volume = volume;
        }
    }

    /// <summary>
    /// Has the same members and constructor as MinKData, but as a separate type a DayKData cannot
    /// be passed where a MinKData is expected.
    /// </summary>
    public class DayKData : KDataBase
    {
        public long TotalVolume { get; set; }
        public string Symbol { get; set; }
        public long DownTick { get; set; }
        public long DownVolume { get; set; }
        public long ItemIndex { get; set; }
        public long UpTick { get; set; }
        public long UpVolume { get; set; }

        public DayKData()
        {
        }

        /// <summary>
        /// Uses the same alphabetical parameter order as the MinKData constructor, so time must be
        /// passed even for a day bar. TotalVolume, IsLast and the String members stay at 0, false
        /// and null.
        /// </summary>
        public DayKData(string symbol, long close, int date, long downTick, long downVolume, long high, long itemIndex, long low, long open, int time, int unchVolume, long upTick, long upVolume, long volume)
        {
            Symbol = symbol;
            Close = close;
            Date = date;
            DownTick = downTick;
            DownVolume = downVolume;
            High = high;
            ItemIndex = itemIndex;
            Low = low;
            Open = open;
            Time = time;
            UnchVolume = unchVolume;
            UpTick = upTick;
            UpVolume = upVolume;
            Volume = volume;
        }
    }

    /// <summary>
    /// Has the same shape as MatchListData, including the constructor, except that TradeQuantity is
    /// a long here and there is no JSON method.
    /// </summary>
    public class SecData
    {
        public int Date { get; set; }
        public int FilledTime { get; set; }
        public long TradingPrice { get; set; }
        public string TradingPriceString { get; set; }
        public string Symbol { get; set; }
        public long Ask { get; set; }
        public long Bid { get; set; }
        public long ItemIndex { get; set; }
        public long TradeQuantity { get; set; }
        public long TradeVolume { get; set; }

        public SecData()
        {
        }

        /// <summary>
        /// Uses the same parameter order as MatchListData's constructor, with tradeQuantity as a
        /// long. TradingPriceString stays null.
        /// </summary>
        public SecData(string symbol, long ask, long bid, long tradingPrice, int date, int filledTime, long itemIndex, long tradeQuantity, long tradeVolume)
        {
            Symbol = symbol;
            Ask = ask;
            Bid = bid;
            TradingPrice = tradingPrice;
            Date = date;
            FilledTime = filledTime;
            ItemIndex = itemIndex;
            TradeQuantity = tradeQuantity;
            TradeVolume = tradeVolume;
        }
    }

    /// <summary>
    /// Holds traded quantity at one price level for a Symbol. Quantity, UpQuantity and DnQuantity
    /// are independent ints, and nothing here derives one from the others.
    /// </summary>
    public class PriceListData
    {
        public int DnQuantity { get; set; }
        public long Price { get; set; }
        public string PriceString { get; set; }
        public int Quantity { get; set; }
        public int UpQuantity { get; set; }
        public string Symbol { get; set; }

        public PriceListData()
        {
        }

        /// <summary>
        /// Sets the price and three counts exactly as passed and leaves PriceString null. For
        /// example, ("X", 1000, 7, 4, 2) gives Price 1000, Quantity 7, UpQuantity 4 and DnQuantity
        /// 2, with no check on how the counts relate.
        /// </summary>
        public PriceListData(string symbol, long price, int quantity, int upQuantity, int dnQuantity)
        {
            Symbol = symbol;
            Price = price;
            Quantity = quantity;
            UpQuantity = upQuantity;
            DnQuantity = dnQuantity;
        }
    }
}
