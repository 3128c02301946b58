namespace PositionAnalyzerPortfolio.DataStruct;

/// <summary>
/// How ChartParameters checks a price: Average when the product has a tick size, MM (no tick size) otherwise.
/// </summary>
public enum CheckTypeEnum
{
    Average,
    MM
}
