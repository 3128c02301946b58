namespace PositionAnalyzer.Model
{
    /// <summary>
    /// Names of the fixed columns of the result tables: the gap and interval headers, and the two flag columns
    /// that say whether a row is shown and whether it gets the switch button.
    /// </summary>
    internal static class ColumnName
    {
        public const string GAP = "Gap";
        public const string INTERVAL = "%";
        public const string IS_VISIBLE = "IsVisible";
        public const string SHOW_SWITCH_BUTTON = "ShowSwitchButton";
    }

    /// <summary>The side codes of ZeroPnlCalData.Side.</summary>
    public enum SIDE_TYPE
    {
        BUY = 1,
        SEL = 2
    }
}
