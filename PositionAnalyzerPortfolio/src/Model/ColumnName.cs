/*
 * Supplies two constant column name strings, "Gap" and "%".
 */
namespace PositionAnalyzerPortfolio.Model
{
    internal static class ColumnName
    {
        public static string COLUMN_NAME_GAP { get; } = "Gap";
        public static string COLUMN_NAME_INTERVAL { get; } = "%";
    }
}
