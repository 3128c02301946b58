namespace Puzzle.Predefine.Interfaces.Culture
{
    /// <summary>
    /// Text of the current language by resource key.
    /// </summary>
    public interface ILanguageSupport
    {
        /// <summary>
        /// The text of the first key that has one.
        /// </summary>
        string GetString(params string[] keys);
    }
}
