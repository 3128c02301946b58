namespace FilledReportModule
{
    /// <summary>
    /// Level of a summary row (SumReportData): a security (iLevel 3), a symbol (2), a side and
    /// price (1), or one fill (Detail, 0).
    /// </summary>
    public enum SummaryEnum
    {
        Detail,
        PriceBsType,
        Symbol,
        Security
    }
}
