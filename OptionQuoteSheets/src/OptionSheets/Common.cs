using System.Collections.Concurrent;
using TCoreAPI;

namespace OptionSheets
{
    /// <summary>
    /// The option sheet's lookups of contract data from the trading core and its INI helpers.
    /// </summary>
    public static class Common
    {
        private static readonly ConcurrentDictionary<string, string> dict_underlyingG = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The option's underlying (the core's Underlying.G). The quote paths pass false and read the
        /// answer kept from an earlier lookup; true (the chain's classification) asks the core again.
        /// </summary>
        public static string GetUnderlyingG(string symbol, bool refresh = false)
        {
            if (!refresh && dict_underlyingG.TryGetValue(symbol, out string underlying))
            {
                return underlying;
            }
            underlying = Util.GetUnderlying_G(symbol);
            dict_underlyingG[symbol] = underlying;
            return underlying;
        }

        public static decimal GetTickSize(string symbol)
        {
            decimal.TryParse(Util.GetInstrumentInfo(symbol).TickSize, out decimal tickSize);
            return tickSize;
        }

        public static string GetTradingDate(string symbol)
        {
            return Util.GetSingleInstrumentInfo("TradingDate", symbol);
        }

        public static bool IsTextAllowed_PosInt(string text)
        {
            return Util.IsTextAllowed_PosInt(text);
        }

        public static string ReadValue(string section, string key, string path, string defaultValue)
        {
            return Util.ReadValue(section, key, path, defaultValue);
        }

        public static string[] ReadKeys(string section, string path)
        {
            return Util.ReadKeys(section, path);
        }

        /// <summary>Sets a key; a null key deletes the section, a null value the key.</summary>
        public static bool WritePrivateProfileString(string section, string key, string value, string path)
        {
            return Util.WriteString(section, key, value, path);
        }
    }

    public static class EnumClass
    {
        /// <summary>Order side as the trading API codes it.</summary>
        public enum OrderSide
        {
            BUY = Puzzle.Predefine.Domains.Services.Order.OrderSide.Buy,
            SELL = Puzzle.Predefine.Domains.Services.Order.OrderSide.Sell,
        }
    }

    public static class Enum
    {
        /// <summary>The trading session half the break-price alert compares in.</summary>
        public enum OPERATION_TYPE
        {
            上半市,
            下半市,
        }
    }
}
