namespace PositionAnalyzer.Model
{
    /// <summary>What one delayed query does: ask the greeks service again, and redraw the view.</summary>
    public class QueryInfo
    {
        public bool GetNewDataFromServer { get; set; }
        public bool NeedUpdateView { get; set; }
    }

    /// <summary>A user-define (historical volatility) subscription: its stamped symbol and its parameters.</summary>
    public class UserDefineInfo
    {
        public string Symbol { get; set; }
        public string Param { get; set; }
    }
}
