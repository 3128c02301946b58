/*
 * Maps a JSON object with short keys such as "to", "s" and "r" onto named string properties, using
 * Newtonsoft attributes to bind each key.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace TVChart.Models
{
    internal class UrlHash
    {
        [JsonProperty("to")]
        public string To { get; set; }

        [JsonProperty("s")]
        public string Symbol { get; set; }

        [JsonProperty("r")]
        public string Interval { get; set; }

        [JsonProperty("indicatorType")]
        public string IndicatorType { get; set; }

        [JsonProperty("showSymbolType")]
        public string ShowSymbolType { get; set; }

        [JsonProperty("act")]
        public string Act { get; set; }

        /// <summary>
        /// The "synUList" key holds a JSON array, read into a string array.
        /// </summary>
        [JsonProperty("synUList")]
        public string[] SynUSymbolList { get; set; }
    }
}
