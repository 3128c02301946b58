using Newtonsoft.Json;
using WebView2WidgetWrapper.Interfaces;

namespace WebView2WidgetWrapper.Models
{
    /// <summary>
    /// URL fragment of the daily-charts page: target page, page symbol and number of trading days;
    /// null values are left out.
    /// </summary>
    internal class DailyChartsURLHash : IJsonSerializable
    {
        [JsonProperty("to")]
        public string To { get; set; }

        [JsonProperty("s")]
        public string Symbol { get; set; }

        [JsonProperty("tradingDays")]
        public int TradingDays { get; set; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
