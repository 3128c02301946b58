namespace StrategyOrder
{
    /// <summary>
    /// The position-effect field of a proportion group's sub-account entry
    /// ("broker|account|multiplier|action|send"), the same string TCoreOrderService builds for SubAcctOrdData,
    /// where Auto is sent as -1.
    /// </summary>
    public enum OrderSubAcctAction
    {
        Auto = -1,
    }
}
