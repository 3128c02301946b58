using Newtonsoft.Json;
using Predefine.Interfaces.Infrastructure.Config;
using System.IO;

namespace WidgetsContainer.Services
{
    /// <summary>
    /// Settings kept as files under one folder (the workspace's WorkSpace folder): private ones as text
    /// (Private\key.txt), public ones as JSON in a file of their name, where the workspace looks for its pages
    /// and workspaces (WorkSpace\page_last, WorkSpace\&lt;name&gt;).
    /// </summary>
    public class ConfigStore : IConfigStore
    {
        private readonly string rootPath;

        public ConfigStore(string rootPath)
        {
            this.rootPath = rootPath;
        }

        public string GetPrivateConfig(string key)
        {
            string path = FilePath("Private", key, ".txt");
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void SavePrivateConfig(string key, string value)
        {
            File.WriteAllText(FilePath("Private", key, ".txt"), value ?? "");
        }

        /// <summary>The object saved under name; without a name, the one saved under the type's name.</summary>
        public T GetPublicConfig<T>(string name = null)
        {
            string path = FilePath("", name ?? typeof(T).Name, "");
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default(T);
        }

        public void SavePublicConfig<T>(T value, string name)
        {
            File.WriteAllText(FilePath("", name ?? typeof(T).Name, ""), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        private string FilePath(string kind, string name, string extension)
        {
            string folder = Path.Combine(rootPath, kind);
            Directory.CreateDirectory(folder);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return Path.Combine(folder, name + extension);
        }
    }
}
