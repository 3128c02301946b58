using I4Framework;
using Puzzle.Predefine.Interfaces.Culture;

namespace WidgetsContainer.Services
{
    /// <summary>Texts of the current culture from the framework's resources: the first of the keys that has one, else "".</summary>
    public class LanguageSupport : ILanguageSupport
    {
        public string GetString(params string[] keys)
        {
            foreach (string key in keys)
            {
                object text = Func.GetResource(key, null);
                if (text != null) return text.ToString();
            }
            return "";
        }
    }
}
