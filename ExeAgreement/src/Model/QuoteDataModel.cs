/*
 * Holds one trading price string for a quote.
 */
namespace ExeAgreement.Model
{
    public class QuoteDataModel
    {
        public string TradingPrice;
    }
}
