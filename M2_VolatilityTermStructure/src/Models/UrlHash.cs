/*
 * Two-field JSON shape, with keys "to" and "act", that becomes the page URL fragment.
 */
using Newtonsoft.Json;

namespace M2_VolatilityTermStructure.Models
{
    [JsonObject]
    class UrlHash
    {
        [JsonProperty("to")]
        public string To { get; set; }

        [JsonProperty("act")]
        public string Act { get; set; }
    }
}
