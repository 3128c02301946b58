namespace ReportModule.ViewModels
{
    /// <summary>
    /// Which rows ReportViewModel.ReportFilter lets through: Type0 all, Type1 orders that can still
    /// be cancelled, Type2 filled (list_execType2 with CumQty above 0), Type3 list_execType3,
    /// Type4 list_execType4.
    /// </summary>
    public enum ReportFilterTypeEnum
    {
        Type0,
        Type1,
        Type2,
        Type3,
        Type4
    }
}
