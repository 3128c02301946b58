namespace Predefine.Interfaces.Infrastructure.Config
{
    /// <summary>
    /// Keeps settings by key: private ones per user as text, public ones as JSON objects.
    /// </summary>
    public interface IConfigStore
    {
        string GetPrivateConfig(string key);
        void SavePrivateConfig(string key, string value);
        /// <summary>
        /// The object saved under the name, or under the type's name when none is given.
        /// </summary>
        T GetPublicConfig<T>(string name = null);
        void SavePublicConfig<T>(T value, string name);
    }
}
