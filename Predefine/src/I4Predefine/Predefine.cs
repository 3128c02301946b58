namespace I4Predefine
{
    /// <summary>
    /// Codes of the option strategy runner (OptionLottery): the closing price kinds its settings screen offers (1 MWP, 2 L, 3 M,
    /// sent to the engine by name) and how a strategy's order price is given (1 a fixed price, 2 calculated).
    /// </summary>
    public static class Predefine
    {
        /// <summary>The closing price kind.</summary>
        public enum emuOrderPrice
        {
            MWP = 1,
            L = 2,
            M = 3
        }

        /// <summary>Order price of a strategy: a fixed price, or one calculated from the pricing inputs.</summary>
        public enum emuOrderType
        {
            Strike = 1,
            Cal = 2
        }
    }
}
