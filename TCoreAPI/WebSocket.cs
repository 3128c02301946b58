namespace TCoreAPI
{
    /// <summary>Values of the risk-control items the core's web socket sends (compared with their int fields).</summary>
    public static class WebSocket
    {
        public static class RiskStatus
        {
            public const int ON = 1;
        }

        public static class APIAction
        {
            public const int DEL = 2;
        }

        public static class RiskConditionType
        {
            public const int ALERT = 0;
            public const int BLOCK = 1;
        }
    }
}
