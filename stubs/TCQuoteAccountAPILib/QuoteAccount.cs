// Stand-in for the trading core's COM API (interop library TCQuoteAccountAPILib): the quote-account login.
// The quote-account server can't be had, so every login is refused: it is kept in memory and never answered.
namespace TCQuoteAccountAPILib
{
    public partial class QuoteAccount
    {
        /// <summary>The quote id of the last login asked for; it stays refused.</summary>
        public string RefusedLogin { get; private set; }

        public void LoginEX(object a0, object a1, object a2, object a3)
        {
            RefusedLogin = System.Convert.ToString(a0);
        }

        public void Disconnect() { }
    }
}
