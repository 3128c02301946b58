namespace PositionAnalyzerPortfolio.DataStruct;

public enum FiltersGroupTypeEnum
{
    Expirations,
    SymbolMonth
}

/// <summary>
/// Chooses whether real positions, simulated trades, or both are shown.
/// </summary>
public enum DisplayTypeEnum
{
    PositionsOnly,
    PositionAndSIMs,
    SIMsOnly,
    PositionVsSIMs
}

public enum ShowTypeEnum
{
    PNL,
    Greeks
}

public enum SkewTypeEnum
{
    Static,
    Dynamic,
    /// <summary>Each underlying's IV is asked once and given to every provider of its symbols.</summary>
    Vol
}
