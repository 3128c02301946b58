/*
 * Declares the enums the position tracker uses to tag symbol kinds, choose how positions are
 * grouped, pick summary statistics and detail rankings, and name arithmetic operations. Members
 * count up from zero, and each of the four short-based enums reserves Non = -1 as a value outside
 * that range.
 */
using Predefine;
using System;
using System.Runtime.CompilerServices;
using I4Framework;
using Newtonsoft.Json;

namespace PositionTracker
{
    /// <summary>
    /// 合约标识
    /// </summary>   
    public enum PosSymbolType:Int32
    {
        /// <summary>
        /// Zero, so an unset field of this type reads as Undefined. Stock through OptionsPut take
        /// the values 1 to 4.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// 股票
        /// </summary>
        Stock,
        /// <summary>
        /// 期货
        /// </summary>
        Futures,
        /// <summary>
        /// 期权认购合约
        /// </summary>
        OptionsCall,
        /// <summary>
        /// 期权认沽合约
        /// </summary>
        OptionsPut
    }

    /// <summary>
    /// 综合分类枚举
    /// 用于界面切换头部综合行情以及下面策略
    /// </summary>
    public enum CombinClassification : short
    {
        ALL = 0,
        ByExchange,
        ByUnderlying,
        BySymbol,
        ByAccount,
        ByTPosition,
        ByYPosition,
        Non = -1

    }

    /// <summary>
    /// 统计指标枚举
    /// </summary>
    public enum TotalMonitorClassification : short
    {
        /// <summary>
        /// DDelta is implicitly 0, so default(TotalMonitorClassification) is DDelta rather than
        /// Non. The same holds for PositionDataRank and Addition in the enums below.
        /// </summary>
        DDelta,
        DGamma,
        DTheta,
        DVega,
        DRho,
        OpenPL,
        TimeValue,
        LongTimeValue,
        ShortTimeValue,
        Theta_LongTimeValue,
        Theta_ShortTimeValue,
        TheoryPL,
        TrialPL,
        OpenPLByTrade,

        ProfitOpenPL,
        ProfitOpenPLByTrade,
        ProfitTheoryPL,
        ProfitTrialPL,
        TdProfit,
        ProfitTdProfit,
        FloatProfitByDate,
        TodayProfit,
        CloseProfitByTrade,
        TdBSPnL,
        TheoyPNL,
        YdOrgPnL,
        Non = -1
    }

    /// <summary>
    /// 明细指标排名枚举
    /// </summary>
    public enum DetailMonitorClassification : short
    {
        PositionDataRank,
        DDetlaRank,
        DGammaRank,
        DThetaRank,
        DVegaRank,
        DTimeValueRank,
        TheoryPLRank,
        Non = -1

    }

    /// <summary>
    /// 运算种类枚举
    /// </summary>
    public enum OperationCal : short
    {
        Addition,
        Subtraction,
        Multiplication,
        Division,
        Non = -1

    }
}
