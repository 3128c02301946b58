namespace TCoreAPI
{
    /// <summary>Replies of the trading core's history queries.</summary>
    public class CommDataTransRespond
    {
        /// <summary>The dialog codes a query reply maps to (QueryHistoryOrder's view model: "ERROR:-300" unsupported, "-400" timed out,
        /// "0" no response, "-500" not implemented).</summary>
        public enum QhRespEnum
        {
            QhUnsupport = 14,
            QhTimeout = 15,
            QhNullResponse = 16,
            QhNotImplemented = 17
        }
    }
}
