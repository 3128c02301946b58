#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Services.Order;

// The helpers ReportHelper calls, used only by FlashOrderBox.

namespace FlashOrderBox.DataModels
{
    public partial class ReportHelper
    {
        /// <summary>Price tests of ReportHelper: the core marks "no price" with long.MinValue.</summary>
        private static class Util
        {
            public static bool IsActual(decimal price) => price != long.MinValue;
            public static bool IsNonActual(decimal price) => price == long.MinValue;
        }
    }
}

namespace FlashOrderBox.Settings
{
    /// <summary>
    /// The Lite box's saved order book of one symbol: the last price and the held order keys with the
    /// order ID each belongs to. Kept as JSON per symbol for the life of the program.
    /// </summary>
    public class FlashOrderBoxLiteConfiguration
    {
        private static readonly ConcurrentDictionary<string, string> saved = new ConcurrentDictionary<string, string>();

        public string Symbol { get; set; } = "";
        public decimal LastPrice { get; set; }
        public OrderBook OrderBoook { get; set; } = new OrderBook();

        /// <summary>The symbol's saved book, or a new empty one.</summary>
        public static FlashOrderBoxLiteConfiguration DeserializeSetting(string symbol)
        {
            if (symbol != null && saved.TryGetValue(symbol, out var json))
            {
                return JsonConvert.DeserializeObject<FlashOrderBoxLiteConfiguration>(json) ?? new FlashOrderBoxLiteConfiguration { Symbol = symbol };
            }
            return new FlashOrderBoxLiteConfiguration { Symbol = symbol ?? "" };
        }

        public static void SerializeSetting(FlashOrderBoxLiteConfiguration setting)
        {
            saved[setting.Symbol] = JsonConvert.SerializeObject(setting);
        }

        /// <summary>The keys of the order ID.</summary>
        public IEnumerable<string> GetOrdIDSet(string ordID)
        {
            return OrderBoook.OrdIDKeys.TryGetValue(ordID, out var keys) ? keys : new List<string>();
        }

        /// <summary>Drops the key from the book and saves it.</summary>
        public void RemoveByKey(string key)
        {
            OrderBoook.Keys.Remove(key);
            foreach (var keys in OrderBoook.OrdIDKeys.Values)
            {
                keys.Remove(key);
            }
            SerializeSetting(this);
        }

        public class OrderBook
        {
            public List<string> Keys { get; set; } = new List<string>();
            public Dictionary<string, List<string>> OrdIDKeys { get; set; } = new Dictionary<string, List<string>>();

            public void SaveKeySet(List<string> keys)
            {
                Keys = keys;
            }
        }
    }
}

namespace Predefine
{
    /// <summary>Order price helpers of ReportHelper.</summary>
    public static class OrderUtility
    {
        /// <summary>
        /// The ladder price of an order without a limit price: side, time in force and symbol leave
        /// it at the price given.
        /// </summary>
        public static decimal CalculatePrice(bool isBuy, decimal price, TimeInForce timeInForce, string symbol)
        {
            return price;
        }
    }
}

namespace TCoreAPI
{
    /// <summary>Reach of the platform services from classes that are not widgets.</summary>
    public static class Api
    {
        /// <summary>
        /// The platform log for the caller with this id: the shared log the host registers
        /// (ICommonLogsFactory), looked up at each write so it can be made before the host starts.
        /// </summary>
        public static ICommonLogs Logger(string id)
        {
            return new HostLog();
        }

        private sealed class HostLog : ICommonLogs
        {
            private static ICommonLogs Log => CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance();
            public void Debug(object sender, string message) => Log.Debug(sender, message);
            public void Debug(string message, int line = 0, string member = "", string file = "") => Log.Debug(message, line, member, file);
            public void Info(object sender, string message) => Log.Info(sender, message);
            public void Info(string message, int line = 0, string member = "", string file = "") => Log.Info(message, line, member, file);
            public void Warn(object sender, string message) => Log.Warn(sender, message);
            public void Warn(string message, int line = 0, string member = "", string file = "") => Log.Warn(message, line, member, file);
            public void Error(object sender, Exception exception) => Log.Error(sender, exception);
            public void Exception(object sender, Exception exception) => Log.Exception(sender, exception);
            public void RunAt(string message, int level) => Log.RunAt(message, level);
            public void Error(object sender, string message) => Log.Error(sender, message);
            public void Error(string message, int line = 0, string member = "", string file = "") => Log.Error(message, line, member, file);
            public void Fatal(object sender, string message) => Log.Fatal(sender, message);
            public void Fatal(string message, int line = 0, string member = "", string file = "") => Log.Fatal(message, line, member, file);
        }
    }
}
