namespace Puzzle.Predefine.Constants
{
    /// <summary>
    /// Key formats shared by the order service and the report and position records, so a record
    /// and the store that indexes it build the same key. Parts are joined by dashes as in
    /// Position's own keys.
    /// </summary>
    public static class PuzzleConstant
    {
        /// <summary>exchange, broker, account</summary>
        public const string AccountKeyFormat = "{0}-{1}-{2}";
        /// <summary>exchange, symbol, broker, account</summary>
        public const string ChannelKeyFormat = "{0}-{1}-{2}-{3}";
        /// <summary>exchange, symbol, broker, account</summary>
        public const string ReportChannelKeyFormat = "{0}-{1}-{2}-{3}";
        /// <summary>exchange, symbol, broker, account, side, open/close</summary>
        public const string PositionKeyFormat = "{0}-{1}-{2}-{3}-{4}-{5}";
    }

    /// <summary>
    /// Kind of a position update, as Position.update reads it from iUpdateType.
    /// </summary>
    public enum PositionUpdateType
    {
        Fill = 1,
        TrfUpdate = 2,
        GroupUpdate = 3,
        TBPnlUpdate = 4,
    }
}
