using Newtonsoft.Json;
using WebView2WidgetWrapper.Interfaces;

namespace WebView2WidgetWrapper.Models
{
    /// <summary>
    /// URL fragment of the volatility-cones page: target page, page symbol and interval, under the
    /// short keys of the web charts' fragments ("to", "s", "r"); null values are left out.
    /// </summary>
    internal class VolatilityConesURLHash : IJsonSerializable
    {
        [JsonProperty("to")]
        public string To { get; set; }

        [JsonProperty("s")]
        public string Symbol { get; set; }

        [JsonProperty("r")]
        public string Interval { get; set; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
