using Newtonsoft.Json;

namespace Predefine.Domains.Infrastructure.ConfigData
{
    /// <summary>
    /// Base of settings kept as JSON in the config store.
    /// </summary>
    public class ConfigJsonData
    {
        /// <summary>
        /// The settings as JSON.
        /// </summary>
        public string Serializable()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Settings read back from JSON into a new object.
        /// </summary>
        public T Deserializable<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
