/*
 * Looks up the point value of a symbol and returns it as a decimal; it returns 0 when the symbol
 * is null or empty, when the text does not parse, or when the lookup throws.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Ioc;
using TCoreAPI;

namespace CondOrderList
{
    public class Common
    {
        public static decimal GetPointValue(string symbol)
        {
            decimal pointValue = 0;
            try
            {
                if (!string.IsNullOrEmpty(symbol))
                {
                    decimal.TryParse(Util.GetInstrumentInfo(symbol).PointValue, out pointValue);
                }
            }
            catch
            {
            }
            return pointValue;
        }
    }
}
