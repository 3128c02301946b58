namespace Puzzle.Predefine.Constants.Services.Order
{
    /// <summary>
    /// ACTIONTYPE of the "ExeAgreement" general query.
    /// </summary>
    public enum EnumExeAgreement
    {
        GetData,
        Execute,
        Cancel,
    }

    /// <summary>
    /// Content kind of a general query.
    /// </summary>
    public enum EnumGeneralQuery
    {
        StrategyManager = 1,
    }
}

namespace Puzzle.Predefine.Constants.Warning
{
    /// <summary>
    /// Warning codes the order widgets show a dialog for.
    /// </summary>
    public enum EnumWarningCode
    {
        OE_StrategyNotExisted = 1,
    }
}
